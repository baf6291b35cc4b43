/*
 * Language buttons. Each ChangeTo method sets LocalizationManager's language, stores the same name
 * under the CurrentLanguage preference, saves it and then calls SetFirstLocalization. On the
 * first-run menu, that call records the choice, asks the splash screen to continue and hides the
 * menu. Every call then fires updateTextsEvent so listeners refresh their texts.
 */
using UnityEngine;
using Assets.SimpleLocalization;
using UnityEngine.Events;
using UnityEngine.UI;

public class LocalizationChanger : MonoBehaviour
{
    public UnityEvent updateTextsEvent;

    public SplashScreen splashScreen;
    public Button firstButton;

    public bool firstLocalizationMenu;

    /// <summary>
    /// When a splash screen is assigned, focus moves to the first button so a gamepad can choose
    /// right away.
    /// </summary>
    void OnEnable()
    {
        if(splashScreen)
        {
            firstButton.Select();
        }
    }

    public void ChangeToEnglish()
    {
        // The name stored in preferences is the same one given to LocalizationManager; other code,
        // such as LocalizeImage, compares against these exact strings.
        LocalizationManager.Language = "English";
        PlayerPrefs.SetString("CurrentLanguage", "English");
        PlayerPrefs.Save();
        SetFirstLocalization();
    }
    public void ChangeToBrazPort()
    {
        LocalizationManager.Language = "Brazilian Portuguese";
        PlayerPrefs.SetString("CurrentLanguage", "Brazilian Portuguese");
        PlayerPrefs.Save();
        SetFirstLocalization();
    }
    public void ChangeToSpanish()
    {
        LocalizationManager.Language = "Spanish";
        PlayerPrefs.SetString("CurrentLanguage", "Spanish");
        PlayerPrefs.Save();
        SetFirstLocalization();
    }
    public void ChangeToGerman()
    {
        LocalizationManager.Language = "German";
        PlayerPrefs.SetString("CurrentLanguage", "German");
        PlayerPrefs.Save();
        SetFirstLocalization();
    }
    public void ChangeToSimplifiedChinese()
    {
        LocalizationManager.Language = "Simplified Chinese";
        PlayerPrefs.SetString("CurrentLanguage", "Simplified Chinese");
        PlayerPrefs.Save();
        SetFirstLocalization();
    }
    public void ChangeToJapanese()
    {
        LocalizationManager.Language = "Japanese";
        PlayerPrefs.SetString("CurrentLanguage", "Japanese");
        PlayerPrefs.Save();
        SetFirstLocalization();
    }
    public void ChangeToTraditionalChinese()
    {
        LocalizationManager.Language = "Traditional Chinese";
        PlayerPrefs.SetString("CurrentLanguage", "Traditional Chinese");
        PlayerPrefs.Save();
        SetFirstLocalization();
    }

    public void ChangeToKorean()
    {
        LocalizationManager.Language = "Korean";
        PlayerPrefs.SetString("CurrentLanguage", "Korean");
        PlayerPrefs.Save();
        SetFirstLocalization();
    }

    public void SetFirstLocalization()
    {
        if(this.firstLocalizationMenu)
        {
            // Marks that the first language choice has been made.
            PlayerPrefs.SetInt("FirstLocalizationSet", 1);

            if(splashScreen)
            {
            splashScreen.LoadNext();
        }

            // The menu hides itself after the first choice; the event below still fires.
            gameObject.SetActive(false); 
        }

        if(updateTextsEvent != null)
        {
            // Listeners re-read their texts after the language switch.
            this.updateTextsEvent.Invoke();
        }
    }
}
