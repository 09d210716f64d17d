// Stand-in for Unity's legacy animation (Animation, AnimationState, AnimationClip): nothing moves; a clip has a name
// and a length, and a state plays for its clip's length divided by its speed on the player loop's time. Clips with a
// length come from UnityEngine.StandIn.Clips; art loaded or wired as a placeholder is a clip of length zero.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public sealed class AnimationClip : Object
    {
        public float length { get; internal set; }
    }

    [Serializable]
    public sealed class AnimationState
    {
        [SerializeField] string m_Name;
        [SerializeField] AnimationClip m_Clip;
        [SerializeField] float m_Speed = 1f;
        [SerializeField] WrapMode m_WrapMode;
        [NonSerialized] bool playing;
        [NonSerialized] float timeAtStart, startedAt;

        AnimationState() { }

        internal AnimationState(string name, AnimationClip clip)
        {
            m_Name = name;
            m_Clip = clip;
        }

        public string name => m_Name;
        public AnimationClip clip { get { return m_Clip; } internal set { m_Clip = value; } }
        public float length => m_Clip != null ? m_Clip.length : 0f;

        public float speed
        {
            get { return m_Speed; }
            set
            {
                timeAtStart = time;
                startedAt = Time.time;
                m_Speed = value;
            }
        }

        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        public float time
        {
            get { return playing ? timeAtStart + (Time.time - startedAt) * m_Speed : timeAtStart; }
            set
            {
                timeAtStart = value;
                startedAt = Time.time;
            }
        }

        internal bool isPlaying => playing && (m_WrapMode == WrapMode.Loop || m_WrapMode == WrapMode.PingPong || (m_Speed >= 0 ? time < length : time > 0));

        /// <summary>Plays from the start, or on from where it is if it is playing already, as Unity does.</summary>
        internal void Play()
        {
            timeAtStart = isPlaying ? time : m_Speed < 0 ? length : 0f;
            startedAt = Time.time;
            playing = true;
        }

        internal void Stop()
        {
            playing = false;
            timeAtStart = 0f;
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] List<AnimationState> m_States = new List<AnimationState>();

        /// <summary>The default clip, which Play() plays.</summary>
        public AnimationClip clip
        {
            get { return m_Animation; }
            set
            {
                m_Animation = value;
                if (value != null && this[value.name] == null) AddClip(value, value.name);
            }
        }

        public AnimationState this[string name] => m_States.FirstOrDefault(s => s.name == name);

        public bool isPlaying => m_States.Any(s => s.isPlaying);

        public bool Play() => m_Animation != null && Play(m_Animation.name);

        /// <summary>Plays the named state and stops the others.</summary>
        public bool Play(string animation)
        {
            var state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!", this);
                return false;
            }
            foreach (var s in m_States) if (s != state) s.Stop();
            state.Play();
            return true;
        }

        public void Stop()
        {
            foreach (var s in m_States) s.Stop();
        }

        public void Stop(string name) => this[name]?.Stop();

        public void Sample() { }

        public AnimationClip GetClip(string name) => this[name]?.clip;

        public void AddClip(AnimationClip clip, string newName)
        {
            var state = this[newName];
            if (state != null) state.clip = clip;
            else m_States.Add(new AnimationState(newName, clip));
        }

        public IEnumerator GetEnumerator() => m_States.ToList().GetEnumerator();
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>Clips that the project's art would hold, for a host or a test to hand to an Animation.</summary>
    public static class Clips
    {
        public static AnimationClip Animation(string name, float length) => new AnimationClip { name = name, length = length };
    }
}
