// Stand-in for UnityEngine.ParticleSystem and its emission module: nothing is simulated; a system keeps whether it
// plays and whether it emits, and Play reaches the systems below it as Unity's does.

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [SerializeField] bool m_EmissionEnabled = true;
        [SerializeField] Color m_StartColor = Color.white;

        public bool isPlaying { get; private set; }

        /// <summary>A view of the system's emission settings: writing to it changes the system.</summary>
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>A view of the system's main settings: writing to it changes the system.</summary>
        public MainModule main => new MainModule(this);

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.isPlaying = true;
        }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public Color startColor
            {
                get { return system.m_StartColor; }
                set { system.m_StartColor = value; }
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled
            {
                get { return system.m_EmissionEnabled; }
                set { system.m_EmissionEnabled = value; }
            }
        }
    }
}
