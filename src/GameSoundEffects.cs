/*
 * Plays clips through a pool of child AudioSources in rotation, with throttling for each sound
 * group. Each group ID keeps a cooldown that Update counts down, the volume of its last play, and
 * the index of the source used last. The lists grow on demand to cover the highest ID seen. Within
 * 0.05 s of a group's last play, a louder request only raises that source's volume, and quieter
 * requests are dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSoundEffects : MonoBehaviour
{
    public AudioSource[] audio;
    private int currentSource = 0;
    private bool canPlay = true;
    private float distanceFromPlayer = 0f;
    private float volumeDistanceModifier = 1f;

    private List<float> soundGroupCooldown;
    private List<float> soundGroupVolume;
    private List<int> previousSoundGroupPlayer;

    // Start is called before the first frame update
    void Start()
    {
        soundGroupCooldown = new List<float>();
        soundGroupVolume = new List<float>();
        previousSoundGroupPlayer = new List<int>();
        audio = GetComponentsInChildren<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < soundGroupCooldown.Count; i++)
        {
            soundGroupCooldown[i] -= Time.deltaTime;
        }
    }

    public void PlayAudio(AudioClip clip, float minPitch, float maxPitch, float volume, int soundGroupID, bool spacialAudio, Vector3 position)
    {
        volumeDistanceModifier = 1f;
        if (spacialAudio)
        {
            distanceFromPlayer = Vector3.Distance(GameManager.instance.playerAttack.transform.position, position);
            // Spatial sounds are silent beyond 20 units, play at full volume within 6 units, and
            // fall off linearly in between. At 13 units, the volume factor is 1 − 7 × 0.07143 =
            // 0.5.
            if(distanceFromPlayer >= 20f) { return; }
            else if(distanceFromPlayer <= 6f)
            {
                volumeDistanceModifier = 1f;
            }
            else
            {
                volumeDistanceModifier = 1f - (distanceFromPlayer - 6f) * 0.07143f;
            }
        }

        // Grows the lists until index soundGroupID exists; group 13 needs 14 entries.
        while (soundGroupCooldown.Count < soundGroupID + 1)
        {
            soundGroupCooldown.Add(0f);
            soundGroupVolume.Add(0f);
            previousSoundGroupPlayer.Add(0);
        }
        if (soundGroupCooldown[soundGroupID] <= 0f || soundGroupVolume[soundGroupID] < volume * volumeDistanceModifier)
        {
            // A louder sound during the cooldown raises the volume of the group's previous source
            // instead of playing.
            if(soundGroupVolume[soundGroupID] < volume * volumeDistanceModifier && soundGroupCooldown[soundGroupID] > 0f)
            {
                audio[previousSoundGroupPlayer[soundGroupID]].volume = volume * volumeDistanceModifier;
                return;
            }
            previousSoundGroupPlayer[soundGroupID] = currentSource;
            soundGroupVolume[soundGroupID] = volume * volumeDistanceModifier;
            soundGroupCooldown[soundGroupID] = 0.05f;
            // The next source in the rotation is stopped and reused, which cuts off whatever it
            // was playing.
            audio[currentSource].Stop();
            audio[currentSource].volume = volume * volumeDistanceModifier;
            audio[currentSource].pitch = Random.Range(minPitch, maxPitch);
            audio[currentSource].clip = clip;
            audio[currentSource].Play();
            currentSource += 1;
            if (currentSource >= audio.Length)
            {
                currentSource = 0;
            }
        }
    }
}
