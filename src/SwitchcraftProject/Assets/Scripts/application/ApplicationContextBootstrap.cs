/*
 * Sets up the application's dependency-injection context when the app starts, and keeps it alive
 * across scene loads. Awake binds shared models, scene engines and services into the context's
 * injector, picking real or mock implementations per platform. Then it starts the context, injects
 * the root objects and calls the root's post-construct hook. LaunchApplication then initialises
 * services in a fixed order and dispatches the launch signal last. Every binding must be
 * registered before the context starts and before any injection or GetInstance call.
 */
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.city;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
	public class ApplicationContextBootstrap : ContextView
	{
		public CoroutineRunner coroutineRunner;
		public ApplicationRoot applicationRoot;
		public ApplicationServicesHolder applicationServicesHolder;
		public LocalNotificationServiceEngine localNotificationServiceEngine;

		[Header("Configs")]
		public CharacterDescriptionsConfig characterDescriptionsConfig;

		[Header("Engines")]
		public TimerServiceEngine timerServiceEngine;
		public BlockInputEngine blockInputEngine;
        public FlyingIconOverlayEngine flyingIconOverlayEngine;

		private void Awake()
		{
			// Passing the component keeps its GameObject through scene loads, so the context and
			// its bound engines survive.
			DontDestroyOnLoad(this);

			ApplicationContext context = new ApplicationContext(this);
			Injector injector = context.injector;

			injector.Bind<ApplicationContext>(context);

			injector.Bind<ApplicationSignals>(new ApplicationSignals());
            injector.Bind<UserDataModel>(new UserDataModel());
            injector.Bind<ContextModel>(new ContextModel());
            injector.Bind<LevelModel>(new LevelModel());

			injector.Bind<ICoroutineRunner>(coroutineRunner);
			injector.Bind<ApplicationServicesHolder>(applicationServicesHolder);
			injector.Bind<ITimerServiceEngine>(timerServiceEngine);
			injector.Bind<IBlockInputEngine>(blockInputEngine);
			injector.Bind<ILocalNotificationServiceEngine>(localNotificationServiceEngine);
            injector.Bind<FlyingIconOverlayEngine>(flyingIconOverlayEngine);

            // WebGL builds get MockConfigService; every other platform gets the real
            // ConfigService.
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                injector.Bind<IConfigService>(new ConfigService());
            }
            else
            {
                injector.Bind<IConfigService>(new MockConfigService());
            }
            injector.Bind<ILocalUserDataService>(new LocalUserDataService());
            injector.Bind<RemoteUserDataService>(new RemoteUserDataService());
			injector.Bind<IUserSettingsService>(new UserSettingsService());

			// FindObjectOfType returns null when no DontEverDestroyServices object is loaded. The
			// frame-rate binding below reads this object on every platform, so it must exist in
			// the scene.
			DontEverDestroyServices dontEverDestroyServices = FindObjectOfType <DontEverDestroyServices>();

			if (Application.platform != RuntimePlatform.WebGLPlayer)
			{
				injector.Bind<ITrackingService>(dontEverDestroyServices.trackingService);
			}
			else
			{
				injector.Bind<ITrackingService>(new MockTrackingService());
			}

			// The real Facebook service is used in the editor, on iOS and on Android; all other
			// platforms get the mock.
			if (Application.isEditor || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				injector.Bind<IFacebookService>(dontEverDestroyServices.facebookService);
			}
			else
			{
				injector.Bind<IFacebookService>(new MockFacebookService());
			}

            // The Adjust choice is inverted relative to the others: the editor and WebGL get the
            // mock.
            if (Application.isEditor || Application.platform == RuntimePlatform.WebGLPlayer)
            {
                injector.Bind<IAdjustService>(new MockAdjustService());
            }
            else
            {
                injector.Bind<IAdjustService>(dontEverDestroyServices.adjustService);
            }

            // The editor and iPhone builds use a mock. It reuses an existing MockVideoAdsService
            // or, if none exists, swaps the real component on the same GameObject for a mock, so
            // the mock shares that object's lifetime.
            if (Application.isEditor || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                MockVideoAdsService mockService = FindObjectOfType<MockVideoAdsService>();
                if (mockService == null)
                {
                    GameObject gameObject = dontEverDestroyServices.videoAdsService.gameObject;
                    Destroy(dontEverDestroyServices.videoAdsService);
                    mockService = gameObject.AddComponent<MockVideoAdsService>();
                }

                // This runs even when an existing mock was found, so the available video count
                // returns to the default on every launch.
                mockService.availableVideoCount = MockVideoAdsService.DEFAULT_AVAILABLE_VIDEOS;
                injector.Bind<IVideoAdsService>(mockService);
            }
            else
            {
                injector.Bind<IVideoAdsService>(dontEverDestroyServices.videoAdsService);
            }

            injector.Bind<IFrameRateService>(dontEverDestroyServices.frameRateService);
            injector.Bind<ApplicationTrackingParameterProvider>(new ApplicationTrackingParameterProvider());

			// The character descriptions asset is the object that serves ICharacterColorsConfig.
			injector.Bind<ICharacterColorsConfig>(characterDescriptionsConfig);

			injector.Bind<IAudioService>(new AudioService());

			// All bindings above come before Start and the Inject calls, so anything resolved from
			// here on finds them.
			context.Start();

			injector.Inject(applicationRoot);
			injector.Inject(applicationServicesHolder);

			// Called by hand because applicationRoot's injected fields are only filled by the
			// Inject call just above.
			applicationRoot.OnPostConstruct();

			LaunchApplication(injector);
		}

		/// <summary>
		/// The order matters. Settings must Init before the frame-rate service reads
		/// IsInBatteryFriendlyMode. The launchApplication signal is dispatched last, so its
		/// listeners see initialised services and the recorded session start.
		/// </summary>
		private static void LaunchApplication(Injector injector)
		{
			IConfigService configService = injector.GetInstance<IConfigService>();
			configService.Init();

			IUserSettingsService settingsService = injector.GetInstance<IUserSettingsService>();
			settingsService.Init();

			IFrameRateService frameRateService = injector.GetInstance<IFrameRateService>();
			frameRateService.SetBatteryFriendlyMode(settingsService.IsInBatteryFriendlyMode);

			injector.GetInstance<ILocalUserDataService>().Init();
			injector.GetInstance<RemoteUserDataService>().Init();
			injector.GetInstance<IAdjustService>().Init();

			LocalHistory.Instance.OnStartSession();
			LocalHistory.Save();

			injector.GetInstance<ApplicationSignals>().launchApplication.Dispatch();
		}
	}
}
