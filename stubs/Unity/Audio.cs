// Stand-in for UnityEngine.AudioSource and AudioClip: nothing is heard; a source plays its clip for the clip's
// length on the player loop's time (a looping one until it is stopped), a one-shot is kept in the source's list
// of those it played, and PlayClipAtPoint makes a "One shot audio" object that lives as long as the clip.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }

        public float length { get; internal set; }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_Loop;
        float startedAt = float.NegativeInfinity;

        /// <summary>Stand-in only (nothing is heard): the clips this source played as one-shots, in order.</summary>
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool isPlaying => m_Clip != null && (m_Loop ? startedAt > float.NegativeInfinity : Time.time - startedAt < m_Clip.length);

        public void Play() => startedAt = Time.time;

        public void Stop() => startedAt = float.NegativeInfinity;

        public void PlayOneShot(AudioClip clip) => oneShots.Add(clip);

        /// <summary>As Unity does: a new object with a source at the position, destroyed when the clip is over.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }
    }
}
