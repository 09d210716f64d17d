// Stand-in for UnityEngine.AudioSource and AudioClip: nothing is heard; a source plays its clip for the clip's
// length on the player loop's time, and PlayClipAtPoint makes a "One shot audio" object that lives that long.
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
        float startedAt = float.NegativeInfinity;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool isPlaying => m_Clip != null && Time.time - startedAt < m_Clip.length;

        public void Play() => startedAt = Time.time;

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
