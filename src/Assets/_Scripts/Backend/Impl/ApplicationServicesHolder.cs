/*
 * Scene component that exposes the injected config and tracking services read-only; FindInstance
 * searches the loaded scenes and returns null when none exists, which ApplicationRestarter checks
 * for.
 */
using UnityEngine;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application
{
    public class ApplicationServicesHolder : MonoBehaviour, IInjectable
    {
        [Inject]
        protected IConfigService _configService;

        [Inject]
        protected ITrackingService _trackingService;

        public IConfigService ConfigService { get { return _configService; } }

        public ITrackingService TrackingService { get { return _trackingService; } }

        public static ApplicationServicesHolder FindInstance() { return UnityEngine.Object.FindObjectOfType<ApplicationServicesHolder>(); }
    }
}
