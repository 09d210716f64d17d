/*
 * Base class for boosters. At preload it registers an effect prefab whose path comes from Type. At
 * level start it binds the user's booster of that Type to the round. Subclasses call UseBooster
 * from their touch handlers.
 */
using UnityEngine;

namespace PuzzleCore
{
	public abstract class BoosterFeature : Feature
	{
		protected BoosterAnimationConfig animationConfig
		{
			get { return configuration.core.animations.boosters; }
		}

		[Inject]
		protected Round round;
		[Inject]
		protected User user;
		[Inject]
		protected IBoosterListView boosterListView;
		[Inject]
		protected Configuration configuration;
		[Inject]
		protected DelayedActionSystem delayedActionSystem;
		[Inject]
		protected ViewFactory viewFactory;
		[Inject]
		protected Events events;

		protected Booster booster;
		AssetProxy<GameObject> boosterEffect;
		protected abstract string Type { get; }

		public void OnRegisterAssetProxiesToPreload()
		{
			// boosterEffect is assigned only here, so this hook must run before UseBooster shows
			// the effect.
			boosterEffect = AssetLoader.LoadLater("Boosts/fx_boost_" + Type.ToLower(), ".prefab");
		}

		public void OnLevelInitialized()
		{
			// A missing booster is created with zero amount and saved into the user state, so
			// later levels find it.
			booster = user.state.boosters.Find(b => b.type == Type);
			if (booster == null)
			{
				booster = new Booster { type = Type, amount = 0, unlocked = true };
				user.Update(state => state.boosters.Add(booster));
			}
			// Selection is reset each level, so touch handlers ignore the booster until it is
			// chosen again.
			booster.selected = false;
			Booster.SetupProxyForBoosterSprite(Type);
			round.boosters.Add(booster);
		}

		protected void UseBooster(Entity entity, float delay, System.Action delayedAction)
		{
			user.Update(state => booster.Use());
			boosterListView.Refresh();
			// The entity stays frozen for exactly the wait before the action runs; for example,
			// crossDelay 0.63 freezes it until Engine.time + 0.63.
			entity.freezeUntil = Engine.time + delay;
			viewFactory.ShowFxAtEntity(boosterEffect, entity);
			delayedActionSystem.After(delay, delayedAction);
			events.BoosterUsed(booster);
		}	
	}
}
