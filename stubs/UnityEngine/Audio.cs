// Stand-in for the Unity engine (UnityEngine.AudioSource, AudioClip): nothing is heard. A source "plays" its clip
// for clip.length seconds of clip time (advanced at pitch speed, so length / pitch real seconds) unless it loops;
// each start prints `sound: <clip name>` through Engine.Print. Clips are silent (AudioClip.Create).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public float length { get; private set; }

        /// <summary>A silent clip of lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] private bool playing;
        [NonSerialized] private float position;   // seconds of clip time played

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool loop { get; set; }

        /// <summary>True from Play until the clip ends or Stop.</summary>
        public bool isPlaying { get { return playing; } }

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            position = 0f;
            Engine.Print("sound: " + clip.name);
        }

        public void Stop() { playing = false; }

        private void OnDisable() { playing = false; }

        private void Update()
        {
            if (!playing || clip == null) return;
            position += Time.deltaTime * Math.Abs(pitch);
            if (position >= clip.length)
            {
                if (loop) position = clip.length > 0f ? position % clip.length : 0f;
                else playing = false;
            }
        }
    }
}
