/*
 * Gives the attached AudioSource a random pitch between minPitch and maxPitch on start and each
 * time the object is re-enabled; OnEnable fetches the source itself because it runs before Start.
 */
using UnityEngine;

public class AudioSourcePitchControl : MonoBehaviour
{
    AudioSource audioSource;
    public float minPitch;
    public float maxPitch;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.pitch = Random.Range(minPitch, maxPitch);
    }

    private void OnEnable()
    {
        if(audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        audioSource.pitch = Random.Range(minPitch, maxPitch);
    }
}
