// Stand-in for UnityEngine's audio (AudioSource, AudioClip, UnityEngine.Audio.AudioMixer): a plain
// engine replacement written from src/'s callers. No sound is made; playback time is tracked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Channels and stream are dropped here, unlike Unity, whose clip keeps its channel count.
    /// </summary>
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        private float volumeValue = 1f, position, oneShotLeft;
        private bool playing;

        public AudioClip clip { get; set; }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public bool loop { get; set; }
        public bool isPlaying => playing || oneShotLeft > 0;
        public float time { get => clip ? position : 0f; set => position = clip ? Mathf.Clamp(value, 0f, clip.length) : 0f; }
        public int timeSamples { get => clip ? (int)(position * clip.frequency) : 0; set => time = clip && clip.frequency > 0 ? (float)value / clip.frequency : 0f; }

        public void Play()
        {
            if (!clip || !isActiveAndEnabled) return;
            if (playing) position = 0;
            playing = true;
        }

        public void Stop() { playing = false; position = 0; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip && isActiveAndEnabled) oneShotLeft = Math.Max(oneShotLeft, clip.length);
        }

        private void OnDisable() { Stop(); oneShotLeft = 0; }

        // Audio runs in real time, so a paused game (timeScale 0) keeps its music going.
        private void Update()
        {
            float dt = Time.unscaledDeltaTime;
            oneShotLeft = Math.Max(0f, oneShotLeft - dt);
            if (!playing) return;
            if (!clip) { Stop(); return; }
            position += dt;
            if (position < clip.length) return;
            if (loop && clip.length > 0) position %= clip.length;
            else Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>
        /// Any name is accepted and true is returned, unlike Unity, which returns false for a
        /// parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
