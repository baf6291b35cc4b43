using UnityEngine;
using UnityEngine.UI;

namespace Assets.SimpleLocalization
{
    /// <summary>
    /// Localized Text component.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class LocalizedText : MonoBehaviour
    {
        /// <summary>
        /// Localization key.
        /// </summary>
        public string LocalizationKey;
        /// <summary>
        /// Set text.text wITH LocalizationManager string
        /// </summary>
        public void Start()
        {
            // It localizes once now, then again on every language change.
            Localize();
            LocalizationManager.LocalizationChanged += Localize;
        }
        /// <summary>
        /// Close listener
        /// </summary>
        public void OnDestroy()
        {
            // The event is static, so without unsubscribing a destroyed component would still be
            // called.
            LocalizationManager.LocalizationChanged -= Localize;
        }

        private void Localize()
        {
            var text = GetComponent<Text>();
            text.text = LocalizationManager.Localize(LocalizationKey);
        }
    }
}
