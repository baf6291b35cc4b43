using UnityEngine;
using TMPro;
using Assets.SimpleLocalization;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UpgradePages : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
