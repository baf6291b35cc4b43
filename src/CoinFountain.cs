/*
 * On start, asks the Currency component for a coin fountain here.
 */
using UnityEngine;

public class CoinFountain : MonoBehaviour
{
    void Start()
    {
		GameManager.instance.GetComponent<Currency>().CoinFountain(transform.position, 1, 0);
	}

    void Update()
    {
        
    }
}
