/*
 * Adds a pre-game booster that turns two gems into a bomb gem and a line gem. Activation plays a
 * sound, waits half a second and gathers replaceable gems. Only when at least two exist does it
 * spend and save the booster and then spawn. Candidates come first from gems inside currently
 * possible moves and, if fewer than two are found, from every replaceable gem on the grid.
 * PickCandidates shuffles them and prefers a pair that doesn't share an edge, and
 * SpawnOnCandidates replaces each gem with a super gem in random order.
 */
namespace PuzzleCore
{
  using PuzzleCore;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using Alsanor.Signals;

  public class LineAndBombPreGameBooster : Feature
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
    Events events;

    [Inject]
    Configuration configuration;

    [Inject]
    Round round;

    [Inject]
    BombGem bombGem;

    [Inject]
    LineGem lineGem;

    [Inject]
    User user;

    [Inject]
    Sounds sounds;

    AnimationConfig.LineAndBombPreGameBoosterAnimationConfig animationConfig
    {
      get { return configuration.core.animations.lineAndBombPreGameBooster; }
    }

    public void OnFetchPreGameBoosterTypes (List<string> boosterTypes)
    {
      boosterTypes.Add ("LineAndBombPreGame");
    }

    public virtual IEnumerator OnActivatePreGameBooster (Booster booster)
    {
      if (booster.type == "LineAndBombPreGame") {
        sounds.lineAndBombPreGameBoosterActivation.Play();

        yield return new WaitForSeconds (0.5f);
        List<Entity> candidates = FindCandidatesForSpawning ();

        // Returns before booster.Use, so a failed search leaves the booster unspent.
        if (candidates.Count < 2) {
          Log.Error ("Can't find candidates for spawning bomb and line boosters");
          yield break;
        }

        booster.Use ();
        user.Save ();

        yield return SpawnOnCandidates (candidates);
      }
    }

    List<Entity> FindCandidatesForSpawning ()
    {
      List<Entity> result = new List<Entity> (grid.size.x * grid.size.y);

      List<FindMoves.SpawningSetMoves> allMoves = findMoves.Find (grid.items, round.currentLevel.spawningSets);

      foreach (FindMoves.SpawningSetMoves setMoves in allMoves) {
        // Each move contributes at most one gem, the first replaceable position in its pattern, so
        // picks spread over different moves.
        foreach (FindMoves.Move move in setMoves.existingMoves) {
          FindMoves.Pattern pattern = findMoves.GetPattern (move.patternIndex);
          foreach (IntVector2 posOffset in pattern.positions) {
            IntVector2 pos = move.position + posOffset;
            Entity item = grid.GetItem (pos);
            if (CanReplaceItem (item, result)) {
              result.Add (item);
              break;
            }
          }
        }
      }

      // The fallback scans the whole grid. CanReplaceItem's Contains check keeps gems already
      // picked from moves from being added twice.
      if (result.Count < 2) {
        IEnumerable<Entity> candidates = grid.items.Flatten ()
          .Where (e => CanReplaceItem (e, result));
        result.AddRange (candidates);
      }

      return result;
    }

    bool CanReplaceItem (Entity e, List<Entity> result)
    {
      // A gem qualifies only if it exists, is of Gem type, can be reached by a hit, sits on a
      // position Events allows for boosters, and hasn't already been chosen.
      return e != null &&
      e.type == EntityType.Gem &&
      hitEntity.CanHitReach (e) &&
      events.IsValidSpawnPositionForBooster (e.gridPosition) &&
      !result.Contains (e);
    }

    IEnumerator SpawnOnCandidates (List<Entity> candidates)
    {
      Entity candidateA;
      Entity candidateB;
      PickCandidates (candidates, out candidateA, out candidateB);

      // bombFirst decides which of the two candidates gets the bomb. The line direction, "H" or
      // "V", is drawn once for the line gem.
      bool bombFirst = LogicRandom.Range (0f, 1f) < 0.5f;
      string lineGemDirection = LogicRandom.Range (0f, 1f) < 0.5f ? "H" : "V";
      // Each pass removes the candidate's view and entity and hands the candidate to a gem
      // factory. For i = 0 or 1, exactly one of the two conditions below holds, so superGem is set
      // before it is added to the pool.
      for (int i = 0; i < 2; i++) {
        Entity candidate = i == 0 ? candidateA : candidateB;
        candidate.DestroyViewIfExisting ();
        pool.DestroyEntity (candidate);

        Entity superGem = null;
        if ((bombFirst && i == 0) || (!bombFirst && i == 1)) {
          superGem = bombGem.Create (candidate);
        }

        if ((bombFirst && i == 1) || (!bombFirst && i == 0)) {
          superGem = lineGem.Create (candidate, lineGemDirection);
        }

        pool.Add (superGem);

        sounds.lineAndBombPreGameBoosterPlacement.Play();
        superGem.Highlight (animationConfig.spawnDuration);
        // Waiting inside the loop spaces the two placements by one spawnDuration each.
        yield return new WaitForSeconds (animationConfig.spawnDuration);
      }
    }

    static void PickCandidates (List<Entity> candidates, out Entity candidateA, out Entity candidateB)
    {
      // Shuffle reorders the caller's list in place, so the search below starts from a random
      // pair. Reading candidates[1] needs at least two entries, which OnActivatePreGameBooster
      // checks first.
      candidates.Shuffle ();
      candidateA = candidates [0];
      candidateB = candidates [1];
      // minimzing the chances of booster spawning on the candidates which are already adjacent.
      if (candidates.Count >= 2) {
        // Takes the first pair, in shuffled order, whose Manhattan distance exceeds 1. Diagonal
        // neighbours, at distance 2, count as non-adjacent. If every pair touches, for example
        // exactly two gems side by side, the first two shuffled entries are kept.
        for (int candidateIndexA = 0; candidateIndexA < candidates.Count; candidateIndexA++) {
          for (int candidateIndexB = candidateIndexA + 1; candidateIndexB < candidates.Count; candidateIndexB++) {
            if (candidates [candidateIndexA].gridPosition.ManhattanDistance (
                    candidates [candidateIndexB].gridPosition) > 1) {
              candidateA = candidates [candidateIndexA];
              candidateB = candidates [candidateIndexB];
              return;
            }
          }
        }
      }
    }
  }
}
