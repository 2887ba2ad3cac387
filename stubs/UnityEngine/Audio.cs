// Stand-in for Unity's UnityEngine: AudioClip and AudioSource, which only record what they are asked to play.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float m_length;

        public float length
        {
            get { return m_length; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_length = frequency > 0 ? (float)lengthSamples / frequency : 0;
            return clip;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float m_volume = 1;
        bool m_playing;
        int m_endFrame;

        public AudioClip clip;
        public bool loop;

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Math.Clamp(value, 0f, 1f); }
        }

        public bool isPlaying
        {
            get { return m_playing && (loop || Engine.FrameCount < m_endFrame); }
        }

        public void Play()
        {
            if (clip == null)
                return;
            Engine.SoundsPlayed.Add(clip.name);
            m_playing = true;
            // No sound plays: the clip counts as playing for its length at 60 steps a second, at
            // least one, so 0.5 s gives 30.
            m_endFrame = Engine.FrameCount + Math.Max(1, (int)Math.Ceiling(clip.length * 60));
        }

        public void Stop()
        {
            m_playing = false;
        }
    }
}
