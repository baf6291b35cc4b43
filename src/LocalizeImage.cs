/*
 * Shows chineseImage when the stored CurrentLanguage is either Chinese variant and englishImage
 * for any other value, both at Start and whenever UpdateLocalization is called again.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeImage : MonoBehaviour
{
    public Image englishImage, chineseImage;

    void Start()
    {
        UpdateLocalization();
    }


    public void UpdateLocalization()
    {
        if(PlayerPrefs.GetString("CurrentLanguage") == "Traditional Chinese" || PlayerPrefs.GetString("CurrentLanguage") == "Simplified Chinese")
        {
            chineseImage.enabled = true;
            englishImage.enabled = false;
        }
        else
        {
            englishImage.enabled = true;
            chineseImage.enabled = false;
        }
    }
}
