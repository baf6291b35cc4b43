// Stand-in for Unity's sound types (AudioClip, AudioSource) and UnityEngine.Audio (AudioMixer, AudioMixerGroup,
// AudioMixerSnapshot): they hold what is set and answer with it; no sound is made.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>A clip: a name and a length (samples / frequency seconds).</summary>
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    /// <summary>
    /// Audio source. Play starts the clip; isPlaying stays true until Stop or until clip.length seconds of
    /// unscaled time have passed (never for a looping clip). PlayOneShot only records the clip (lastOneShot,
    /// oneShotCount). With playOnAwake and a clip, the source plays when it is enabled, as in Unity.
    /// (Engine sends OnEnable and OnDisable to every Behaviour, so playOnAwake works.)
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;

        [NonSerialized] bool playing;
        [NonSerialized] float startedAt;
        /// <summary>The clip of the latest PlayOneShot, and how many PlayOneShot calls were made (for tests).</summary>
        [field: NonSerialized] public AudioClip lastOneShot { get; private set; }
        [field: NonSerialized] public int oneShotCount { get; private set; }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { playing = false; }

        bool Finished => clip == null || (!loop && Time.unscaledTime - startedAt >= clip.length);

        public bool isPlaying => playing && !Finished;

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            startedAt = Time.unscaledTime;
        }
        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            lastOneShot = clip;
            oneShotCount++;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Mixer: exposed float parameters held by name; snapshots made on first FindSnapshot; TransitionTo
    /// makes a snapshot the current one.</summary>
    public class AudioMixer : Object
    {
        [NonSerialized] Dictionary<string, float> floats;
        [NonSerialized] Dictionary<string, AudioMixerSnapshot> snapshots;
        /// <summary>The snapshot of the latest TransitionTo (null before any), for tests.</summary>
        [field: NonSerialized] public AudioMixerSnapshot currentSnapshot { get; internal set; }

        public bool SetFloat(string name, float value) { (floats ??= new Dictionary<string, float>())[name] = value; return true; }
        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            return floats != null && floats.TryGetValue(name, out value);
        }
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            snapshots ??= new Dictionary<string, AudioMixerSnapshot>();
            if (!snapshots.TryGetValue(name, out var s)) snapshots[name] = s = new AudioMixerSnapshot { name = name, audioMixer = this };
            return s;
        }
    }

    public class AudioMixerGroup : Object { }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer;
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.currentSnapshot = this; }
    }
}
