// Stands in for Unity's audio: nothing is heard. A clip knows its length from its WAV header, and a source
// that plays it without looping stops once that length has passed.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        internal static AudioClip FromWav(byte[] wav)
        {
            int byteRate = BitConverter.ToInt32(wav, 28), dataSize = BitConverter.ToInt32(wav, 40);
            return new AudioClip { length = byteRate > 0 ? dataSize / (float)byteRate : 0 };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float startedAt;
        bool playing;
        public AudioClip clip;
        public float volume = 1, pitch = 1, spatialBlend;
        public bool loop, playOnAwake = true, ignoreListenerPause;
        public int priority = 128;
        public bool isPlaying => playing && clip != null && (loop || Time.unscaledTime - startedAt < clip.length / Mathf.Max(.01f, Mathf.Abs(pitch)));
        public void Play() { playing = clip != null; startedAt = Time.unscaledTime; }
        public void Stop() { playing = false; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1;
        public static bool pause;
    }
}
