/*
 * Checks a level whenever the level editor serializes it, and shows an alert if it has no usable
 * spawning set or if every spawning set has zero minimum moves. Saving is not stopped.
 */
namespace PuzzleCore {
  public class SpawningSetsValidation : Feature {
    [Inject] AlertView alertView;

    public void OnLevelEditorSerializeLevel(Level level) {
      ValidateHavingAtLeastSomeSpawningSet(level);
      ValidateMinMoves(level);
    }

    void ValidateHavingAtLeastSomeSpawningSet(Level level) {
      // Only the first spawning set is checked for entries; later sets may still be empty.
      if (level.spawningSets == null || level.spawningSets.Count == 0 || level.spawningSets[0].entries == null || level.spawningSets[0].entries.Count == 0) {
        alertView.Show("Level doesn't have non-empty spawning sets!");
      }
    }

    void ValidateMinMoves(Level level) {
      // A null or empty list is skipped here because the check above has already raised an alert
      // for it.
      if (level.spawningSets != null && level.spawningSets.Count > 0) {
        var totalMinMoves = level.spawningSets.SumBy (set => set.minMoves);
        // Example: two sets with minMoves 0 and 0 sum to 0 and trigger the alert; 0 and 3 do not.
        if (totalMinMoves == 0) {
          alertView.Show("All spawning sets have zero minMoves!");
        }
      }
    }
  }
}
