/*
 * Sets up shooter items and their target fields from level definitions, then reacts to hits on
 * them. A plain shooter counts its hitpoints down and, at zero, flies to the next position in a
 * shared, ordered list of target fields, hitting or pushing what lies on each tile it crosses. A
 * directional shooter, at zero, travels in one fixed direction, hits the destructible entity on
 * each tile it passes, and then destroys itself. The init callbacks must run before
 * OnLevelInitialized, because that method builds the target list that OnHit and ActivateShooter
 * read. The class also registers level editor brushes and a Shooter objective.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PuzzleCore 
{
	public class Shooter : Feature 
	{
		[Inject] private Pool pool;
		[Inject] private Grid grid;
		[Inject] private HitEntity hitEntity;
		[Inject] private Events events;

		private const float speed = 0.1f;
		private const float directionalSpeed = 0.15f;
		/// <summary>
		/// Shared by every shooter, so it holds the hitpoints of whichever item ConfigureItem ran
		/// on last.
		/// </summary>
		private int originalHitpoints;

		/// <summary>
		/// Positions of all ShooterTarget fields, sorted by their configuration value 0. Every
		/// plain shooter indexes this list through its own shooter.currentPoint.
		/// </summary>
		private List<IntVector2> targetPositionList;

		[Inject] private LevelEditorViewConfig levelEditorViewConfig;

		#region Init Fields and Items

		public void OnInitItem(Entity e)
		{
			// Definition "l" is the plain shooter. The other four are directional shooters, and
			// each index into grid.allDirections must match its type name (0 Right, 1 Up, 2 Left,
			// 3 Down).
			if (e.definition == "l")
			{
				e.type = "Shooter";
				ConfigureItem(e);
			}
			else if (e.definition == "R" || e.definition == "U" || e.definition == "L" || e.definition == "u")
			{
                if (e.definition == "R")
                {
                    e.type = "DirectionShooterRight";
                    e.shooter.direction = grid.allDirections[0];
                }
                else if (e.definition == "U")
                {
                    e.type = "DirectionShooterUp";
                    e.shooter.direction = grid.allDirections[1];
                }
                else if (e.definition == "L")
                {
                    e.type = "DirectionShooterLeft";
                    e.shooter.direction = grid.allDirections[2];
                }
                else if (e.definition == "u")
                {
                    e.type = "DirectionShooterDown";
                    e.shooter.direction = grid.allDirections[3];
                }
				// Directional types report objectiveType Shooter, the same type as the objective
				// added in OnLevelEditorInitPossibleObjectives.
				e.objectiveType = "Shooter";
				ConfigureItem(e);
			}
		}

		private void ConfigureItem(Entity e)
		{
			e.blocking = true;
			e.destructable = false;
			e.hittableByNeighbors = true;
			// Hitpoints come from configuration value 1. The sprite index equals the remaining
			// hits, so the HitpointsView sprite array is indexed by hitpoints; for example, 3 hits
			// show sprite 3.
			e.hitpoints = e.ParseConfiguration(1);
			e.spriteIndex = e.hitpoints;
			originalHitpoints = e.hitpoints;
		}

		public void OnInitField(Entity e)
		{
			if (e.definition == "M")
			{
				e.type = "ShooterTarget";
				e.hitable = false;
				e.blockWater = true;
				// Configuration value 0 picks the sprite and also serves as the sort key that
				// orders targets in OnLevelInitialized.
				e.spriteIndex = e.ParseConfiguration(0);
			}
		}

        public void OnLevelInitialized()
        {
            // The list is rebuilt from scratch on each call, so targets from an earlier level do
            // not remain.
            targetPositionList = new List<IntVector2>();
            List<Entity> shooterTargetList = new List<Entity>();

            foreach (Entity poolEntity in pool)
            {
                if (poolEntity.type == "ShooterTarget")
                {
                    shooterTargetList.Add(poolEntity);
                }
            }

            if (shooterTargetList.Count > 0)
            {
                // Targets are sorted in ascending order by configuration value 0. For example,
                // targets with values 3, 1 and 2 end up in the order 1, 2, 3.
                shooterTargetList.Sort(delegate(Entity e, Entity i) {
                    return e.ParseConfiguration(0).CompareTo(i.ParseConfiguration(0));
                });

                int orderIndex = 0;
                foreach (var target in shooterTargetList)
                {
                    targetPositionList.Add(target.gridPosition);
                    // A plain shooter placed on a target starts with that target's index, so its
                    // first activation moves it to the following target. Shooters standing
                    // elsewhere keep whatever currentPoint they already had.
                    Entity shooterEntity = grid.GetItem(target.gridPosition);
                    if (shooterEntity != null)
                    {
                        if (shooterEntity.type == "Shooter")
                        {
                            shooterEntity.shooter.currentPoint = orderIndex;
                        }
                    }
                    // The counter advances for every target, whether or not a shooter stands on
                    // it, so indices stay aligned with targetPositionList.
                    orderIndex += 1;
                }
            }
        }

		#endregion

		#region Hit Shooters

		public void OnHit(Entity subject, HitContext context) 
		{
			if (subject.type == "Shooter") 
			{
                if (subject.canInteract)
                {
                    // Hits only count down while the shooter is not moving and at least one target
                    // exists.
                    if (!subject.move.active && targetPositionList.Count != 0)
                    {
                        subject.hitpoints--;
                        subject.spriteIndex = subject.hitpoints;
                        subject.view.GetComponent<SpriteRenderer>().sprite = subject.view.GetComponent<HitpointsView>().sprites[subject.hitpoints];
                    }
                    // At zero, the shooter flies first, and only then are its hitpoints and sprite
                    // reset to the configured value, ready for the next cycle.
                    if (subject.hitpoints == 0)
                    {
                        ActivateShooter(subject, context.match);
                        subject.hitpoints = subject.ParseConfiguration(1);
                        subject.spriteIndex = subject.hitpoints;
                        subject.view.GetComponent<SpriteRenderer>().sprite = subject.view.GetComponent<HitpointsView>().sprites[subject.hitpoints];
                    }
                }
			} 
			else if (subject.type == "DirectionShooterLeft" || subject.type == "DirectionShooterUp" || subject.type == "DirectionShooterRight" || subject.type == "DirectionShooterDown") 
			{
                if (subject.canInteract)
                {
                    // Directional shooters lose hitpoints without the movement check, and they
                    // fire only once because activation ends in their destruction.
                    subject.hitpoints--;
                    subject.spriteIndex = subject.hitpoints;
                    subject.view.GetComponent<SpriteRenderer>().sprite = subject.view.GetComponent<HitpointsView>().sprites[subject.hitpoints];
                    if (subject.hitpoints == 0)
                    {
                        ActivateDirectionShooter(subject, context.match);
                    }
                }
			}
		}


        #region Activate Shooter

        private void ActivateShooter(Entity subject, Match match)
        {
            subject.hitable = false;
            // Advances through the targets cyclically. For example, with 3 targets and
            // currentPoint 2, the result is (2+1) % 3 = 0.
            subject.shooter.currentPoint = (subject.shooter.currentPoint + 1) % targetPositionList.Count;

            IntVector2 targetPos = targetPositionList[subject.shooter.currentPoint];
            Entity flyingItemOnTargetPos = grid.GetFlying(targetPos);

            // If another flying entity occupies the target, or the shooter already stands on it,
            // the shooter does not move and becomes hitable again at once.
            if (flyingItemOnTargetPos == null && subject.gridPosition != targetPos)
            {
                IntVector2 dir = targetPos - subject.gridPosition;
                Vector2 diff = new Vector2(dir.x, dir.y);

                // Duration is the distance times 0.1. For example, an offset of (3,4) has
                // magnitude 5, which gives 0.5.
                float duration = (subject.gridPosition - targetPos).magnitude * speed;

                subject.Move(subject.gridPosition, targetPos, duration);
                // The shooter stays on the Flying layer during travel and returns to the Item
                // layer in the last scheduled step.
                grid.SetEntityLayer(subject, Layer.Flying);

                // The distance is truncated to whole tiles. For example, a diagonal offset of
                // (1,1) with magnitude about 1.41 gives 1 tile.
                int tilesToTravel = (int)(subject.gridPosition - targetPos).magnitude;

                for (int i = 1; i <= tilesToTravel; i++)
                {
                    // A copy of i is needed because a C# for loop shares one variable across every
                    // closure, so each callback would otherwise see the final value.
                    int count = i;
                    float delay = i*(duration / tilesToTravel);
                    // Each intermediate tile is the start position plus the fraction i/tiles of
                    // the offset, rounded. For example, from (0,0) to (3,4) there are 5 tiles, and
                    // i=1 gives (0.6,0.8), which rounds to (1,1).
                    var gridPos = (subject.position + ((float)i / (float)tilesToTravel) * diff).Round();

                    subject.After(delay, delegate (Entity e) {
                        Entity flyingEntity = grid.GetHighestEntityIfValid(gridPos);
                        if (flyingEntity != null)
                        {
                            // A destructible entity is hit with its current hitpoints as the
                            // amount. Any other entity that still has a layer is pushed instead.
                            if (flyingEntity.canBeHit && flyingEntity.destructable)
                            {
                                hitEntity.HitPosition(flyingEntity, flyingEntity.hitpoints, 0, new HitContext() {
                                    match = match
                                });
                            }
                            else if (flyingEntity.layer != Layer.Null)
                            {
								events.PushItem(flyingEntity, match);
                            }
                        }

                        // The last step also handles a Cover entity on the target: the item
                        // beneath it is hit if destructible and pushed otherwise. The shooter then
                        // lands and becomes hitable again.
                        if (count == tilesToTravel)
                        {
                            if (flyingEntity.layer == Layer.Cover)
                            {
                                Entity itemEntity = grid.GetItem(gridPos);
                                if (itemEntity != null)
                                {
                                    if (itemEntity.canBeHit && itemEntity.destructable)
                                    {
                                        var hitContext = new HitContext
                                        {
                                            match = match
                                        };
                                        hitEntity.Hit(itemEntity, ref hitContext);
                                    }
                                    else
                                    {
										events.PushItem(flyingEntity, match);
                                    }
                                }
                            }

                            grid.SetEntityLayer(subject, Layer.Item);
                            subject.hitable = true;
                        }
                    });
                }
            }
            else
            {
                subject.hitable = true;
            }
        }

        #endregion

        #region Activate Directional Shooter

        private void ActivateDirectionShooter(Entity subject, Match match)
        {
            // Hitable is never restored here, because the entity is destroyed at the end of its
            // travel.
            subject.hitable = false;
            

            IntVector2 startPos = subject.gridPosition;
            IntVector2 direction = subject.shooter.direction;
            // The direction is scaled by the grid size and then by 10. For example, direction
            // (1,0) on a 9x9 grid gives a border of (9,0), a target of start+(90,0) and 90 tiles
            // of travel.
            IntVector2 borderMapSize = new IntVector2(direction.x * grid.size.x, direction.y * grid.size.y);
            IntVector2 targetPos1 = startPos + borderMapSize * 10;
            // Directions are axis-aligned, so the distance is the absolute value of the non-zero
            // component.
            int tileToTravel = (targetPos1 - startPos).x == 0 ? Mathf.Abs((targetPos1 - startPos).y) : Mathf.Abs((targetPos1 - startPos).x);

            // The move ends one border length beyond targetPos1 and takes tileToTravel*0.15, which
            // keeps it in step with the per-tile callbacks.
            subject.Move(subject.gridPosition, targetPos1 + borderMapSize, tileToTravel * directionalSpeed);

            // One callback is scheduled per tile at count*0.15. The final one removes the view and
            // the entity.
            for (int i = 0; i <= tileToTravel; i++)
            {
                int count = i;
                if (count == tileToTravel)
                {
                    subject.After(count * directionalSpeed, delegate (Entity e) {
                        subject.view.DestroyView();
                        pool.DestroyEntity(subject);
                    });
                }
                else
                {
                    subject.After(count * directionalSpeed, delegate (Entity e) {
                        Entity hitable = grid.GetHighestEntityIfValid(new IntVector2(startPos.x + count * direction.x, startPos.y + count * direction.y));
                        if (hitable != null)
                        {
                            // The shooter itself and EmptyField entities are skipped. Destructible
                            // entities take a hit of 1.
                            if (hitable != subject && hitable.type != "EmptyField")
                            {
                                if (hitable.canBeHit && hitable.destructable)
                                {
                                    hitEntity.HitPosition(hitable, 1, 0, new HitContext() {
                                        match = match
                                    });
                                }
                            }
                        }
                    });
                }
            }
        }

        #endregion

        #endregion

        #region LevelEditor

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {            
            var brushes = new List<ABrush>();

			var shooterSprites = levelEditorViewConfig.shooter.shooterHitpointsView.sprites;
            // Brushes start at index 1, so sprite 0 gets no brush; it serves as the group icon
            // below.
            for (int i = 1; i < shooterSprites.Length; i++)
			{
                brushes.Add(new SimpleBrush(Layer.Item, "Shooter", "l", i.ToString(), shooterSprites[i]));
			}
			//Left
			var shooterLeftSprites = levelEditorViewConfig.shooter.shooterLeftHitpointsView.sprites;
            for (int i = 1; i < shooterLeftSprites.Length; i++)
			{
				brushes.Add(new SimpleBrush(Layer.Item, "DirectionShooterLeft", "L", i.ToString(), shooterLeftSprites[i]));
			}
			//Up
			var shooterUpSprites = levelEditorViewConfig.shooter.shooterUpHitpointsView.sprites;
			for (int i = 1; i < shooterUpSprites.Length; i++)
			{
				brushes.Add(new SimpleBrush(Layer.Item, "DirectionShooterUp", "U", i.ToString(), shooterUpSprites[i]));
			}
			//Right
			var shooterRightSprites = levelEditorViewConfig.shooter.shooterRightHitpointsView.sprites;
			for (int i = 1; i < shooterRightSprites.Length; i++)
			{
				brushes.Add(new SimpleBrush(Layer.Item, "DirectionShooterRight", "R", i.ToString(), shooterRightSprites[i]));
			}
			//Down
			var shooterDownSprites = levelEditorViewConfig.shooter.shooterDownHitpointsView.sprites;
			for (int i = 1; i < shooterDownSprites.Length; i++)
			{
				brushes.Add(new SimpleBrush(Layer.Item, "DirectionShooterDown", "u", i.ToString(), shooterDownSprites[i]));
			}





			var targetSprites = levelEditorViewConfig.shooter.shooterTarget.sprites;
            for (int i = 1; i < targetSprites.Length; i++)
			{
                brushes.Add(new SimpleBrush(Layer.Field, "ShooterTarget", "M", i.ToString(), targetSprites[i]));
			}

            BrushGroup brushGroup = new BrushGroup("Shooter BrushGroup", levelEditorViewConfig.shooter.shooterHitpointsView.GetSprite(0), brushes);
            brushGroups.Add(brushGroup);
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
			// Uses autoAmount, so no fixed count is supplied with the objective.
			possibleObjectives.Add(new Objective{
				type = "Shooter", 
				autoAmount = true
			});
        }
		#endregion
	}
}
