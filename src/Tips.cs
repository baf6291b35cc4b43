/*
 * Shows the tip at GameManager's currentTip index when the object starts, then advances that
 * shared index, wrapping to zero after the last tip.
 */
using UnityEngine;
using TMPro;

public class Tips : MonoBehaviour
{
    public TextMeshProUGUI tipText;
    // Start is called before the first frame update
    void Start()
    {
        tipText.text = GameManager.instance.tips[GameManager.instance.currentTip];
        GameManager.instance.currentTip++;
        if (GameManager.instance.currentTip > GameManager.instance.tips.Length - 1)
        {
            GameManager.instance.currentTip = 0;
        }
    }
}
