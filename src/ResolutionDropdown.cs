/*
 * Fills a dropdown with every resolution the display reports and stores the chosen list index in
 * PlayerPrefs under "Resolution". SetResolution applies a choice and expects Start to have filled
 * the array first.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResolutionDropdown : MonoBehaviour
{
    Resolution[] resolutions;
    public TMP_Dropdown resolutionDropdown;

    public void Start()
    {
        resolutions = Screen.resolutions;

        resolutionDropdown.ClearOptions();

        List<string> options = new List<string>();
        int currentResolutionIndex = 0;

        for(int i = 0; i < resolutions.Length; i++)
        {
            string option = resolutions[i].width.ToString() + " x " + resolutions[i].height.ToString();
            options.Add(option);

            // Several entries can share a size and differ only in refresh rate. When no choice is
            // saved, the first match is stored, and that saved index wins below. For example, with
            // matches at 5 and 6, the key is set to 5, the loop reaches 6, and then 5 is restored.
            if(resolutions[i].width == Screen.currentResolution.width)
            {
                if(resolutions[i].height == Screen.currentResolution.height)
                {
                    currentResolutionIndex = i;

                    if(!PlayerPrefs.HasKey("Resolution"))
                    {
                        PlayerPrefs.SetInt("Resolution", currentResolutionIndex);
                    }                    
                }
            }
        }

        if(PlayerPrefs.HasKey("Resolution"))
        {
            currentResolutionIndex = PlayerPrefs.GetInt("Resolution");
        }

        resolutionDropdown.AddOptions(options);
        resolutionDropdown.value = currentResolutionIndex;
        resolutionDropdown.RefreshShownValue();
    }

    public void SetResolution(TMP_Dropdown change)
    {
        Resolution res = resolutions[change.value];
        Screen.SetResolution(res.width, res.height, Screen.fullScreen);

        PlayerPrefs.SetInt("Resolution", change.value);

        PlayerPrefs.Save();
    }
}
