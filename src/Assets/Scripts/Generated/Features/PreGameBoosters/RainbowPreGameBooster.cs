/*
 * Adds a pre-game booster that replaces one gem with a rainbow entity. Activation plays a sound,
 * waits half a second and collects candidate gems. If any exist, it spends and saves the booster,
 * picks one at random and swaps it for a rainbow built through the pool, events and view factory.
 * Besides being a reachable gem on a valid booster position, a candidate must fulfil no objective
 * and must have a swappable, coloured orthogonal neighbour.
 */
namespace PuzzleCore
{
  using PuzzleCore;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;
  using Alsanor.Signals;

  public class RainbowPreGameBooster : Feature
  {
    [Inject]
    HitEntity hitEntity;

    [Inject]
    Grid grid;

    [Inject]
    Pool pool;

    [Inject]
    FindMoves findMoves;

    [Inject]
    ObjectiveSystem objectiveSystem;

    [Inject]
    Events events;

    [Inject]
    ViewFactory viewFactory;

    [Inject]
    Configuration configuration;

    [Inject]
    User user;

    [Inject]
    Sounds sounds;

    AnimationConfig.RainbowPreGameBoosterAnimationConfig animationConfig
    {
      get { return configuration.core.animations.rainbowPreGameBooster; }
    }

    public void OnFetchPreGameBoosterTypes (List<string> boosterTypes)
    {
      boosterTypes.Add ("RainbowPreGame");
    }

    public virtual IEnumerator OnActivatePreGameBooster (Booster booster)
    {
      if (booster.type == "RainbowPreGame") {
        sounds.rainbowPreGameBoosterActivation.Play();

        yield return new WaitForSeconds (0.5f);
        List<Entity> candidates = FindCandidatesForSpawning ();

        // Stops before booster.Use, so the booster stays unspent when no gem qualifies.
        if (candidates.Count == 0) {
          Log.Error ("Can't find candidate for spawning rainbow booster");
          yield break;
        }

        booster.Use ();
        user.Save ();

        Entity entityToReplaceWithRainbow = candidates.Random ();

        yield return ReplaceGemWithRainbow (entityToReplaceWithRainbow);
      }
    }

    List<Entity> FindCandidatesForSpawning ()
    {
      List<Entity> result = new List<Entity> (grid.size.x * grid.size.y);

      for (int x = 0; x < grid.size.x; x++) {
        for (int y = 0; y < grid.size.y; y++) {
          IntVector2 pos = new IntVector2 (x, y);
          Entity item = grid.GetItem (pos);

          if (item != null &&
          item.type == EntityType.Gem &&
          events.IsValidSpawnPositionForBooster (pos) &&
          hitEntity.CanHitReach (item) &&
          !objectiveSystem.IsEntityFulfillingAnyObjective (item) &&
          CanSwapWithNeighbor (item)) {
            result.Add (item);
          }
        }
      }

      return result;
    }

    bool CanSwapWithNeighbor (Entity item)
    {
      for (int difX = -1; difX <= 1; difX++) {
        for (int difY = -1; difY <= 1; difY++) {
          // Keeps only the four orthogonal offsets, (0,±1) and (±1,0); diagonals and the centre
          // cell are skipped.
          if ((difX == 0 && difY != 0) || (difX != 0 && difY == 0)) {
            Entity neighbor = grid.GetItemIfValid (new IntVector2 (difX, difY) + item.gridPosition);
            // A neighbour counts only if it has a colour and is swappable.
            if (neighbor != null && neighbor.color != EntityColor.None && neighbor.swappable) {
              return true;
            }
          }
        }
      }

      return false;
    }

    IEnumerator ReplaceGemWithRainbow (Entity gem)
    {
      // The cell is read before the gem is destroyed, because the rainbow is placed on it with
      // position and move target both set to it.
      IntVector2 position = gem.gridPosition;
      gem.DestroyViewIfExisting ();
      pool.DestroyEntity (gem);

      Entity rainbow = pool.CreateEntity (true);
      rainbow.definition = EntityType.Definitions.Rainbow;
      rainbow.position = rainbow.move.target = position;
      events.InitItem (rainbow);
      viewFactory.Create (rainbow);
      rainbow.view.PlayCreationEffectIfPossible ();
      sounds.rainbowPreGameBoosterPlacement.Play();
      rainbow.Highlight (animationConfig.spawnDuration);
      yield return new WaitForSeconds (animationConfig.spawnDuration);
    }
  }
}
