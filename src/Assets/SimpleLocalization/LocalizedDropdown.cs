/*
 * Shows each dropdown option i as the localized text of LocalizationKeys[i]. Start fills the
 * options once and subscribes to LocalizationChanged, and OnDestroy unsubscribes so a destroyed
 * component is not called back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.SimpleLocalization
{
    /// <summary>
    /// Localized window Dropdown component.
    /// </summary>
    [RequireComponent(typeof(Dropdown))]
    public class LocalizedDropdown : MonoBehaviour
    {
        /// <summary>
        /// Localization keys.
        /// </summary>
        public string[] LocalizationKeys;

        public void Start()
        {
            Localize();
            LocalizationManager.LocalizationChanged += Localize;
        }

        public void OnDestroy()
        {
            LocalizationManager.LocalizationChanged -= Localize;
        }

        private void Localize()
        {
            var dropdown = GetComponent<Dropdown>();

            // Options are matched to keys by index, so the dropdown needs at least as many options
            // as there are keys.
            for (var i = 0; i < LocalizationKeys.Length; i++)
            {
                dropdown.options[i].text = LocalizationManager.Localize(LocalizationKeys[i]);
            }

            // The caption is set for the selected option; an index with no key leaves the caption
            // as it is.
            if (dropdown.value < LocalizationKeys.Length)
            {
                dropdown.captionText.text = LocalizationManager.Localize(LocalizationKeys[dropdown.value]);
            }
        }
    }
}
