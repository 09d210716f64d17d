/*
 * Handles a board reshuffle by reassigning entities where they stand instead of moving the whole
 * board. Setup sorts swappable, reshuffle-allowed entities into reassigned ones, whose views are
 * destroyed, and preserved ones, which keep their state. A backtracking search then moves the
 * preserved entities onto cells of reassigned ones so that none of them sits in a match, and
 * SmartAssignment fills the reassigned entities. If a reshuffle is still needed, Setup runs again
 * and a second assignment follows, and finally views are recreated and arriving checks applied.
 */
namespace PuzzleCore
{
  using PuzzleCore;
  using System.Collections.Generic;
  using UnityEngine;
  using Alsanor.Signals;

  public class ReshuffleByReassigning : Feature
  {
    [Inject]
    SmartAssignment smartAssignment;

    [Inject]
    ViewFactory viewFactory;

    [Inject]
    Round round;

    [Inject]
    Events events;

    [Inject]
    FindMoves findMoves;

    [Inject]
    ReshuffleSystem reshuffleSystem;

    [Inject]
    FindMatches findMatches;

    [Inject]
    ArrivingSystem arrivingSystem;

    /// <summary>
    /// These three fields are per-call working state that Setup rebuilds on each reshuffle.
    /// </summary>
    Matrix<Entity> items;
    List<Entity> preserved = new List<Entity> ();
    List<Entity> entitiesThatNeedViews = new List<Entity> ();

    public void OnReshuffle (Matrix<Entity> items)
    {
      this.items = items;
      Setup ();

      MovePreservedEntitiesToRandomPositions ();

      smartAssignment.Assign (this.items, true, true);
      if (reshuffleSystem.ShouldReshuffle (true)) {
        // The retry rebuilds both lists from the current board, but
        // MovePreservedEntitiesToRandomPositions is not called again.
        Setup ();
        smartAssignment.Assign (this.items, false, true);
      }

      foreach (Entity entity in entitiesThatNeedViews) {
        entity.reshuffle.isReshuffling = false;
        arrivingSystem.AddIfApplicable (entity);
        viewFactory.Create (entity);
      }

      foreach (Entity entity in preserved) {
        entity.reshuffle.isReshuffling = false;
        entity.reshuffle.canBeExchangedForPotentialMove = false;
        arrivingSystem.AddIfApplicable (entity);
      }
    }

    /// <summary>
    /// For the preserved entity at index, tries exchanging its cell with a randomly chosen
    /// reassigned entity. It accepts the exchange when the entity forms no match and every later
    /// preserved entity can also be placed, recursing on index + 1. With no reassigned entities the
    /// loop is skipped and false is returned.
    /// </summary>
    bool MovePreservedEntitiesToRandomPositions (int index = 0)
    {
      if (index >= preserved.Count) {
        return true;
      }

      Entity entity = preserved [index];
      for (int j = 0; j < entitiesThatNeedViews.Count; j++) {
        int indexVictim = LogicRandom.Range (0, entitiesThatNeedViews.Count - j);
        Entity victim = entitiesThatNeedViews [indexVictim];
        IntVector2 source = entity.move.target;
        IntVector2 destination = victim.move.target;
        entity.position = entity.move.target = destination;
        victim.position = victim.move.target = source;

        // The matrix is updated together with both entities' position and move target, so items
        // keeps matching each entity's cell for the match check below.
        items [source] = victim;
        items [destination] = entity;

        Match match = findMatches.FindMatchAtPosition (entity.move.target, (Entity[,]) items, false, true);

        if (match == null && MovePreservedEntitiesToRandomPositions (index + 1)) {
          return true;
        }

        entitiesThatNeedViews.SwitchPlaces (indexVictim, entitiesThatNeedViews.Count - 1);
      }

      return false;
    }

    void Setup ()
    {
      entitiesThatNeedViews.Clear ();
      preserved.Clear ();

      foreach (Entity entity in items) {
        // Only swappable, reshuffle-allowed entities take part, and every other entity is left
        // untouched.
        if (entity != null && entity.swappable && entity.reshuffle.allowed) {
          if (!entity.reshuffle.preserveState) {
            if (entity.view) {
              Obj.Destroy (entity.view);
            }

            SmartAssignment.PrepareForSmartAssignment (entity, entity.move.target);
            entitiesThatNeedViews.Add (entity);
          } else {
            preserved.Add (entity);
            // Preserved entities are marked as exchangeable during assignment, and OnReshuffle
            // clears the mark after assignment ends.
            entity.reshuffle.canBeExchangedForPotentialMove = true;
          }

          entity.reshuffle.isReshuffling = true;
        }
      }
    }

    public void OnLevelEnded ()
    {
      reshuffleSystem.Reset ();
    }
  }
}
