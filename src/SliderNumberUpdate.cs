/*
 * Shows a slider's value as text, refreshing only when the value differs from the last one shown.
 * The value is scaled and suffixed, or replaced by a localized word when the slider is at its
 * maximum and that option is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderNumberUpdate : MonoBehaviour
{
    [SerializeField]private Slider slider;
    [SerializeField]private TextMeshProUGUI text;
    private float sliderValue;
    public float multyplier = 1;
    public string afterSign = "";
    public bool wordNeverAtMax;

    private void Start()
    {
        // This sentinel differs from any real slider value, so the first Update always writes the
        // text.
        sliderValue = -1000000;
    }
    private void Update()
    {
        if (sliderValue != slider.value)
        {
            UpdateText();
        }
    }
    public void UpdateText()
    {
        sliderValue = slider.value;
        if (sliderValue == slider.maxValue && wordNeverAtMax)
        {
            text.text = Assets.SimpleLocalization.LocalizationManager.Localize("Menu.SettingsNeverTime");
        }
        else
        {
            // For example, a value of 0.5 with multyplier 100 and afterSign "%" shows "50%".
            text.text = (sliderValue*multyplier).ToString()+ afterSign;
        }
    }
}
