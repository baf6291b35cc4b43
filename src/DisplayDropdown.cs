/*
 * Fills a dropdown with one localized "Display N" entry per display and stores the chosen index in
 * the UnitySelectMonitor PlayerPrefs key. It then has ResolutionDropdown run its Start again and
 * apply its resolution.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.SimpleLocalization;
using TMPro;

public class DisplayDropdown : MonoBehaviour {
    private Display[] displays;
    public TMP_Dropdown displayDropdown;
    public ResolutionDropdown resolutionDropdown;

    void Start() {
        displays = Display.displays;

        displayDropdown.ClearOptions();
        List<string> options = new List<string>();
        int start = 0;

        for (int i = 0; i < displays.Length; i++) {
            string displayName = LocalizationManager.Localize("Menu.Display") + " " + (i + 1);
            options.Add(displayName);

            // An active display sets the default; if several are active the last one wins, and it
            // is saved only when no choice is stored yet.
            if (displays[i].active) {
                start = i;
                if (!PlayerPrefs.HasKey("UnitySelectMonitor")) {
                    PlayerPrefs.SetInt("UnitySelectMonitor", start);
                }
            }
        }

        // A stored choice overrides the detected one.
        if (PlayerPrefs.HasKey("UnitySelectMonitor")) {
            start = PlayerPrefs.GetInt("UnitySelectMonitor");
        }

        displayDropdown.AddOptions(options);
        displayDropdown.value = start;
        displayDropdown.RefreshShownValue();
    }

    public void SetResolution(TMP_Dropdown change) {
        PlayerPrefs.SetInt("UnitySelectMonitor", change.value);
        PlayerPrefs.Save();

        resolutionDropdown.Start();
        resolutionDropdown.SetResolution(resolutionDropdown.resolutionDropdown);
    }
}
