// Stand-in for UnityEngine.ParticleSystem and its emission module: nothing is simulated; a system keeps whether it
// emits and its start colour.

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [SerializeField] bool m_EmissionEnabled = true;
        [SerializeField] Color m_StartColor = Color.white;

        /// <summary>A view of the system's emission settings: writing to it changes the system.</summary>
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>A view of the system's main settings: writing to it changes the system.</summary>
        public MainModule main => new MainModule(this);

        public void Play(bool withChildren = true) { }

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
