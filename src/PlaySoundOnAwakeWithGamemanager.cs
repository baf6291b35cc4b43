/*
 * Whenever the object is enabled, hands the configured clip, pitch range, volume and ID to the
 * game manager's sound player.
 */
using UnityEngine;

public class PlaySoundOnAwakeWithGamemanager : MonoBehaviour
{
    [SerializeField] AudioClip audioClip;
    [SerializeField] float minPitch;
    [SerializeField] float maxPitch;
    [SerializeField] float volume;
    [SerializeField] int soundID;
    [SerializeField] public Transform position;



    private void OnEnable()
    {
        // An unassigned or destroyed Transform counts as false here, so the call passes false and
        // Vector3.zero instead of a position.
        if (position)
        {
            GameManager.instance.soundEffetcs.PlayAudio(audioClip, minPitch, maxPitch, volume, soundID, true, position.position);
        }
        else
        {
            GameManager.instance.soundEffetcs.PlayAudio(audioClip, minPitch, maxPitch, volume, soundID, false, Vector3.zero);
        }
    }
}
