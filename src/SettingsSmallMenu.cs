/*
 * Loads the four saved settings values (sound, music, screen shake, camera lead) from the
 * GameManager save data into sliders on start. It writes all four back whenever a slider changes.
 * After both steps it asks the music manager to apply the volume.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsSmallMenu : MonoBehaviour
{
    public Slider soundSlider;
    public Slider musicSlider;
    public Slider screenShakeSlider;
    public Slider cameraLeadSlider;
    private void Start()
    {
        float newSoundSliderValue = GameManager.instance.saveLoad.soundVolume;
        float newMusicSliderValue = GameManager.instance.saveLoad.musicVolume;
        float newScreenShakeSliderValue = GameManager.instance.saveLoad.screenShakeAmount;
        float newCameraLeadSliderValue = GameManager.instance.saveLoad.cameraLeadAmount;

        soundSlider.value = newSoundSliderValue;
        musicSlider.value = newMusicSliderValue;
        screenShakeSlider.value = newScreenShakeSliderValue;
        cameraLeadSlider.value = newCameraLeadSliderValue;
        // The loaded volumes are applied right away, so the audio matches the saved values before
        // the player touches a slider.
        GameManager.instance.musicManager.SetSoundVolume();
    }

    /// <summary>
    /// All four values are written back, not just the sound slider, so one handler can serve every
    /// slider.
    /// </summary>
    public void SoundVolumeChanged()
    {
        GameManager.instance.saveLoad.soundVolume = soundSlider.value;
        GameManager.instance.saveLoad.musicVolume = musicSlider.value;
        GameManager.instance.saveLoad.screenShakeAmount = screenShakeSlider.value;
        GameManager.instance.saveLoad.cameraLeadAmount = cameraLeadSlider.value;
        GameManager.instance.musicManager.SetSoundVolume();
    }
}
