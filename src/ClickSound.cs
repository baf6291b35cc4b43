/*
 * Plays a clip whenever the Button on this object is clicked. Start adds and sets up an
 * AudioSource routed to the UI effects mixer group taken from the GameManager's MusicManager, then
 * hooks the click listener that calls PlaySoud.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ClickSound : MonoBehaviour {
    private Button button { get { return GetComponent<Button>(); } }
    private AudioSource source { get { return GetComponent<AudioSource>(); } }
    public AudioClip sound;
    public bool dontRandomPitch;
    public bool dissableAfterFirstClick;

    private void Start() {
        gameObject.AddComponent<AudioSource>();
        GetComponent<AudioSource>().outputAudioMixerGroup = GameManager.instance.GetComponent<MusicManager>().uiEffectsGroup;
        source.clip = sound;
        source.playOnAwake = false;
        button.onClick.AddListener(() => { PlaySoud(); });
    }

    private void PlaySoud() {
        // The pitch is set on the source itself, so it stays at the last random value until the
        // next click changes it.
        if (!dontRandomPitch) {
            source.pitch = Random.Range(0.9f, 1.1f); // Vary pitch
        }
        source.PlayOneShot(sound);
        if (dissableAfterFirstClick) {
            // Only this component is disabled; the Button itself stays interactable.
            enabled = false;
        }
    }
}
