// Stand-in for Unity's engine API (UnityEngine, UnityEngine.Audio): audio sources, clips, the DSP clock and mixers, as state
// (no sound). A source plays its clip from Play (or from the PlayScheduled DSP time) until the clip's length has passed
// on AudioSettings.dspTime (unscaled time, as Unity's audio clock), or forever if it loops.
// Stand-in only: AudioClip.Create(string name, float length); `new AudioMixer()`, `new AudioMixerGroup()`,
// `new AudioMixerSnapshot()` (Unity gives no constructors; set `name` if wanted).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        AudioClip() { }
        public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
    }

    public static class AudioSettings
    {
        public static double dspTime => Time.unscaledTime;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, playOnAwake = true;
        public float volume = 1;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        [NonSerialized] bool _on;
        [NonSerialized] double _start;

        public bool isPlaying => _on && clip != null && (loop || AudioSettings.dspTime < _start + clip.length);

        public void Play() => PlayScheduled(AudioSettings.dspTime);

        public void PlayScheduled(double time)
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            _on = true;
            _start = time;
        }

        public void Stop() => _on = false;

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() => _on = false;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { _floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _floats.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object { }

    public class AudioMixerSnapshot : Object { }
}
