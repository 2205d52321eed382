// Stand-in for the Unity engine: Animation with one clip and its AnimationState. A playing state advances
// by deltaTime x speed each frame (Engine.RunFrame); Once and Default stop and go back to 0 past either
// end, Loop and PingPong keep the time growing, ClampForever holds it at the end.
using System;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationCurve
    {
    }

    public class AnimationState
    {
        internal readonly AnimationClip m_clip;
        internal bool m_bPlaying;

        internal AnimationState(AnimationClip clip)
        {
            m_clip = clip;
        }

        public float speed { get; set; } = 1.0f;
        public float time { get; set; }
        public float normalizedTime
        {
            get { return time / m_clip.length; }
            set { time = value * m_clip.length; }
        }
    }

    public class Animation : Behaviour
    {
        private AnimationClip m_clip;
        private AnimationState m_state;

        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get { return m_state != null && m_state.m_bPlaying; } }

        public AnimationClip clip
        {
            get { return m_clip; }
            set
            {
                m_clip = value;
                m_state = (value == null) ? null : new AnimationState(value);
            }
        }

        public AnimationState this[string name]
        {
            get { return (m_clip != null && m_clip.name == name) ? m_state : null; }
        }

        // plays on from the current time
        public bool Play()
        {
            if (m_state == null)
                return false;
            m_state.m_bPlaying = true;
            return true;
        }

        public void Stop()
        {
            if (m_state == null)
                return;
            m_state.m_bPlaying = false;
            m_state.time = 0;
        }

        public void Rewind()
        {
            if (m_state != null)
                m_state.time = 0;
        }

        internal void Advance(float deltaTime)
        {
            if (!isPlaying)
                return;
            m_state.time += deltaTime * m_state.speed;
            if (wrapMode == WrapMode.ClampForever)
                m_state.time = Math.Clamp(m_state.time, 0, m_clip.length);
            else if ((wrapMode == WrapMode.Default || wrapMode == WrapMode.Once) && (m_state.time > m_clip.length || m_state.time < 0))
                Stop();
        }
    }
}
