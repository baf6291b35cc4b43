// Stand-in for Introloop: IntroloopAudio (a music asset), IntroloopPlayer (the one music player: play, fade, stop,
// as state to read back) and IntroloopTrack (the player's track object). No sound is made.
using System;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>A piece of looping music.</summary>
public class IntroloopAudio : ScriptableObject { }

/// <summary>The track that plays the player's music: what plays, at what volume, through which mixer group.</summary>
public class IntroloopTrack : MonoBehaviour
{
    [NonSerialized] public IntroloopAudio audio;
    [NonSerialized] public bool isPlaying;
    /// <summary>The fade volume, 0 to 1.</summary>
    [NonSerialized] public float volume;
    [NonSerialized] public AudioMixerGroup mixerGroup;
    [NonSerialized] internal float fadeTarget, fadeRate;

    public void SetMixerGroup(AudioMixerGroup group) => mixerGroup = group;
}

/// <summary>Made on first use (kept across scenes, as the package does). Fades run in unscaled time.</summary>
public class IntroloopPlayer : MonoBehaviour
{
    static IntroloopPlayer instance;
    [NonSerialized] IntroloopTrack track;

    public static IntroloopPlayer Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("IntroloopPlayer");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<IntroloopPlayer>();
            }
            return instance;
        }
    }

    IntroloopTrack Track
    {
        get
        {
            if (track == null)
            {
                var child = new GameObject("IntroloopTrack");
                child.transform.SetParent(transform, false);
                track = child.AddComponent<IntroloopTrack>();
            }
            return track;
        }
    }

    /// <summary>Starts the audio from its beginning; with a fade length the volume rises from 0 over that time.</summary>
    public void Play(IntroloopAudio audio, float fadeLengthSeconds = 0f)
    {
        var t = Track;
        t.audio = audio;
        t.isPlaying = audio != null;
        t.fadeTarget = 1f;
        if (fadeLengthSeconds > 0) { t.volume = 0f; t.fadeRate = 1f / fadeLengthSeconds; }
        else { t.volume = 1f; t.fadeRate = 0f; }
    }

    /// <summary>Fades the volume to 0 over the time, then stops.</summary>
    public void StopFade(float fadeLengthSeconds)
    {
        var t = Track;
        if (!t.isPlaying) return;
        if (fadeLengthSeconds <= 0) { Stop(); return; }
        t.fadeTarget = 0f;
        t.fadeRate = 1f / fadeLengthSeconds;
    }

    public void Stop()
    {
        var t = Track;
        t.isPlaying = false; t.volume = 0f; t.fadeRate = 0f;
    }

    /// <summary>The audio playing now, null when stopped.</summary>
    public IntroloopAudio GetPlayingAudio() => Track.isPlaying ? Track.audio : null;

    void Update()
    {
        var t = Track;
        if (!t.isPlaying || t.fadeRate <= 0) return;
        t.volume = Mathf.MoveTowards(t.volume, t.fadeTarget, t.fadeRate * Time.unscaledDeltaTime);
        if (t.volume == t.fadeTarget)
        {
            t.fadeRate = 0;
            if (t.fadeTarget == 0f) Stop();
        }
    }
}
