/*
 * Reads localization data named Localization in Awake, and SetLocalization switches the active
 * language to the name it is given.
 */
using TMPro;
using UnityEngine;

namespace Assets.SimpleLocalization
{
    public class Example : MonoBehaviour
    {
        public TextMeshProUGUI FormattedText;
        public void Awake()
        {
            LocalizationManager.Read("Localization");
        }

        public void SetLocalization(string localization)
        {
            LocalizationManager.Language = localization;
        }
    }
}
