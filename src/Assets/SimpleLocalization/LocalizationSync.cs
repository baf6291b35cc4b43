using UnityEngine;

namespace Assets.SimpleLocalization
{
    /// <summary>
    /// Localization synchronization with Google Spreadsheets.
    /// </summary>
    [ExecuteInEditMode]
    public class LocalizationSync : MonoBehaviour
    {
        /// <summary>
        /// You can find this string in your document URL.
        /// </summary>
        public string TableId;

        /// <summary>
        /// Each key must match the tab name in your spreadsheet.
        /// </summary>
        public Sheet[] Sheets;

        /// <summary>
        /// Folder for localization files. You must specify the folder inside the Resources folder.
        /// </summary>
        public Object SaveFolder;

        /// <summary>
        /// Index {0} takes TableId and index {1} takes a sheet's gid. The export comes back as CSV.
        /// </summary>
        private const string UrlPattern = "https://docs.google.com/spreadsheets/d/{0}/export?format=csv&gid={1}";
    }
}
