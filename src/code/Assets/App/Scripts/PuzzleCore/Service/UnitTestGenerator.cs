/*
 * Records a play-test in the level editor and writes it out as C# test fixture source.
 * OnLevelEditorStartPlaying resets the record and takes the level id and logic seed; OnSwap then
 * appends the grid positions of each swap, and OnLevelEnded captures the moves made and the
 * objectives. Save works only after OnLevelEnded has run since the last start, because starting
 * sets objectives back to null. The generated Run sets the same random seed, sets the level up,
 * replays each swap once the entities settle, and asserts the final moves and objective amounts.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PuzzleCore {
  /// <summary>Turns a level play-tested in the level editor into a test fixture: the level's code, the seed of the
  /// round and the swaps made, replayed and checked against the moves and objective counts the play-test ended with.
  /// Save copies the fixture to the clipboard.</summary>
  public class UnitTestGenerator : Feature {
    [Inject] private LevelEditorLevels levels;
    [Inject] private Round round;

    private string levelId;
    private int seed;
    private int movesMade;
    private Objective[] objectives;
    private readonly List<KeyValuePair<IntVector2, IntVector2>> swaps = new List<KeyValuePair<IntVector2, IntVector2>>();

    public void OnLevelEditorStartPlaying() {
      levelId = levels.CurrentLevel.id;
      // With no Engine instance the seed is recorded as 0.
      seed = Engine.instance != null ? Engine.instance.logicSeed : 0;
      objectives = null;
      swaps.Clear();
    }

    public void OnSwap(Entity a, Entity b) {
      // levelId is null until the first play-test starts, so earlier swaps are not recorded.
      if (levelId != null) {
        swaps.Add(new KeyValuePair<IntVector2, IntVector2>(a.gridPosition, b.gridPosition));
      }
    }

    /// <summary>Keeps the moves made and the round's objectives (their counts stay, as the next round makes new
    /// ones) before the editor sets the level up again.</summary>
    public void OnLevelEnded() {
      movesMade = round.movesMade;
      objectives = round.objectiveProgress.ToArray();
    }

    public void Save() {
      if (objectives == null) {
        Log.Warning("Play the level to its end first to create a unit test of it.");
        return;
      }
      // Selecting and copying a TextEditor's text is how this puts the fixture on the system
      // clipboard.
      var editor = new TextEditor { text = CreateFixture() };
      editor.SelectAll();
      editor.Copy();
      Log.Info("Unit test of level " + levelId + " copied to the clipboard.");
    }

    public string CreateFixture() {
      var name = new StringBuilder();
      // Characters that are not letters or digits become underscores so the class name is valid,
      // e.g. "lvl-3.a" gives "lvl_3_a"; a null id gives "Level".
      foreach (var c in levelId ?? "Level") {
        name.Append(char.IsLetterOrDigit(c) ? c : '_');
      }

      var code = new StringBuilder();
      code.Append("using System.Collections;\nusing System.Collections.Generic;\nusing UnityEngine;\n\n");
      code.Append("namespace PuzzleCore\n{\n");
      code.Append("\tpublic class Level_" + name + "_Test : TestFixture\n\t{\n");
      code.Append("\t\t[Inject] Core core;\n\t\t[Inject] Grid grid;\n\t\t[Inject] Round round;\n");
      code.Append("\t\t[Inject] ExecuteMoveController executeMove;\n\n");
      code.Append("\t\tpublic IEnumerator Run()\n\t\t{\n");
      code.Append("\t\t\tLevel level = " + levels.GetLevelCode() + ";\n");
      code.Append("\t\t\tEngine.logicRandom = new System.Random(" + seed + ");\n");
      // availableMoves is read from the round when the fixture is created, not recorded at the
      // start of play.
      code.Append("\t\t\tyield return core.InitLevel(level, " + round.availableMoves + ");\n");
      code.Append("\t\t\tcore.StartLevel();\n");
      foreach (var swap in swaps) {
        code.Append("\t\t\tyield return Swap(" + swap.Key.x + ", " + swap.Key.y + ", " + swap.Value.x + ", " + swap.Value.y + ");\n");
      }
      code.Append("\t\t\twhile (!core.EntitiesSettled) yield return null;\n");
      code.Append("\t\t\tEngine.LogAssert(round.movesMade == " + movesMade + ", \"moves made\");\n");
      for (var i = 0; i < objectives.Length; i++) {
        var objective = objectives[i];
        // Each objective's ToString text becomes the message of its assert.
        code.Append("\t\t\tEngine.LogAssert(round.objectiveProgress[" + i + "].currentAmount == " + objective.currentAmount
          + ", \"" + objective + "\");\n");
      }
      code.Append("\t\t}\n\n");
      code.Append("\t\tIEnumerator Swap(int fromX, int fromY, int toX, int toY)\n\t\t{\n");
      // Waiting before each swap replays the moves on a settled board, as in the play-test.
      code.Append("\t\t\twhile (!core.EntitiesSettled) yield return null;\n");
      code.Append("\t\t\tvar from = new IntVector2(fromX, fromY);\n\t\t\tvar to = new IntVector2(toX, toY);\n");
      code.Append("\t\t\texecuteMove.ExecuteSwap(grid.GetItem(from), grid.GetItemIfValid(to), from, to);\n");
      code.Append("\t\t\tyield return null;\n\t\t}\n\t}\n}\n");
      return code.ToString();
    }
  }
}
