/*
 * Holds the UI references for one quest entry and has no behaviour of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestItem : MonoBehaviour
{
    public Slider levelSlider;
    public Image startImage;
    public Text questProgressText;
    public TextMeshProUGUI questNameText;
}
