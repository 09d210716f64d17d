/*
 * Creates a StrongBlockerRemover item for small matches that contain a block. When it is triggered
 * it plays a sound, asks FirstBlockerRemover to attack count times from its own position, delay
 * seconds apart, and then hits its own cell.
 */
using UnityEngine;

namespace PuzzleCore
{
	class StrongBlockerRemover : Feature
	{
		[Inject]
		Pool pool;

		[Inject]
		Round round;

		[Inject]
		Explosions explosions;

		[Inject]
		HitEntity hitEntity;

		[Inject]
		ViewFactory viewFactory;

		[Inject]
		Sounds sounds;

		[Inject]
		DelayedActionSystem delayedAction;

		[Inject]
		FirstBlockerRemover firstBlockerRemover;

		/// <summary>
		/// With count 3, the attacks run at 0, 0.2 and 0.4 seconds, all before the self-hit at 0.6.
		/// </summary>
		const float delay = 0.2f;
		const int count = 3;

		public bool OnProcessMatch(Match match)
		{
			if (match.blockCount > 0 && match.totalLineLength < 5)
			{
				Create(match.activeEntity.gridPosition);

				return true;
			}

			return false;
		}

		public bool OnTrigger(Entity e, TriggerType type)
		{
			if (e.type == "StrongBlockerRemover")
			{
				Execute(e);
				return true;
			}

			return false;
		}

		void Execute(Entity subject)
		{
			sounds.objectiveRemover.Play();

			// The swap is read once here and passed to every attack.
			var swap = subject.swap;

			for (var i = 0; i < count; i++)
			{
				subject.After(
					delay * i,
					e => { firstBlockerRemover.Attack(subject.position, swap); }
				);
			}
			
			// One point of damage with no delay on the remover's own position, after the last
			// attack.
			subject.After(0.6f, e => { hitEntity.HitPosition(subject, 1, 0f); });
		}

		public Entity Create(IntVector2 pos)
		{
			var entity = pool.CreateEntity();
			entity.type = "StrongBlockerRemover";
			entity.move.target = pos;
			entity.position = pos;

			entity.layer = Layer.Item;
			entity.swappable = true;
			entity.trickling = true;
			entity.triggerBySwapping = true;
			entity.triggerByDoubleTapping = true;
			entity.triggerByDestroying = true;

			viewFactory.Create(entity);

			return entity;
		}
	}
}
