/*
 * Refreshes the currency UI once when this object starts.
 */
using UnityEngine;

public class CoinsUpdateUI : MonoBehaviour
{
    void Start()
    {
        GameManager.instance.currency.UpdateUI();
    }
}
