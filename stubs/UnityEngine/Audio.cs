// Stand-in for Unity: audio. No sound is made (no device here); a clip has the length its WAV header
// gives, and a source plays it for that long.
using System;
using System.Text;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        internal AudioClip(string name, byte[] wav)
        {
            this.name = name;
            int byteRate = BitConverter.ToInt32(wav, 28);
            for (int i = 12; i + 8 <= wav.Length; i += 8 + BitConverter.ToInt32(wav, i + 4))
                if (Encoding.ASCII.GetString(wav, i, 4) == "data") length = (float)BitConverter.ToInt32(wav, i + 4) / byteRate;
        }
    }

    public class AudioSource : Behaviour
    {
        float remaining;

        public AudioClip clip;
        public float volume = 1;
        public bool loop;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            remaining = clip != null ? clip.length : 0;
            isPlaying = clip != null;
        }

        public void Stop() { isPlaying = false; }

        public void PlayOneShot(AudioClip oneShot, float volumeScale) { }

        internal void Step(float dt)
        {
            if (!isPlaying || loop) return;
            remaining -= dt;
            if (remaining <= 0) isPlaying = false;
        }
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000;
    }
}
