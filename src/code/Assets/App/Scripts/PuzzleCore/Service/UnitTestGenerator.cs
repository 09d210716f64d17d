using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>Turns a level play-tested in the level editor into a test fixture: the level's code, the seed of the
    /// round and the swaps made, replayed and checked against the moves and objective counts reached. Save copies the
    /// fixture to the clipboard.</summary>
    public class UnitTestGenerator : Feature
    {
        [Inject] private LevelEditorLevels levels;
        [Inject] private Round round;

        private string levelCode;
        private string levelId;
        private int seed;
        private readonly List<KeyValuePair<IntVector2, IntVector2>> swaps = new List<KeyValuePair<IntVector2, IntVector2>>();

        public void OnLevelEditorStartPlaying()
        {
            levelCode = levels.GetLevelCode();
            levelId = levels.CurrentLevel.id;
            seed = Engine.instance != null ? Engine.instance.logicSeed : 0;
            swaps.Clear();
        }

        public void OnSwap(Entity a, Entity b)
        {
            if (levelCode != null)
            {
                swaps.Add(new KeyValuePair<IntVector2, IntVector2>(a.gridPosition, b.gridPosition));
            }
        }

        public void Save()
        {
            if (levelCode == null)
            {
                Log.Warning("Play the level first to create a unit test of it.");
                return;
            }
            var editor = new TextEditor { text = CreateFixture() };
            editor.SelectAll();
            editor.Copy();
            Log.Info("Unit test of level " + levelId + " copied to the clipboard.");
        }

        public string CreateFixture()
        {
            var name = new StringBuilder();
            foreach (var c in levelId ?? "Level")
            {
                name.Append(char.IsLetterOrDigit(c) ? c : '_');
            }

            var code = new StringBuilder();
            code.Append("using System.Collections;\nusing System.Collections.Generic;\nusing UnityEngine;\n\n");
            code.Append("namespace PuzzleCore\n{\n");
            code.Append("\tpublic class Level_" + name + "_Test : TestFixture\n\t{\n");
            code.Append("\t\t[Inject] Core core;\n\t\t[Inject] Grid grid;\n\t\t[Inject] Round round;\n");
            code.Append("\t\t[Inject] ExecuteMoveController executeMove;\n\n");
            code.Append("\t\tpublic IEnumerator Run()\n\t\t{\n");
            code.Append("\t\t\tLevel level = " + levelCode + ";\n");
            code.Append("\t\t\tEngine.logicRandom = new System.Random(" + seed + ");\n");
            code.Append("\t\t\tyield return core.InitLevel(level, " + round.availableMoves + ");\n");
            code.Append("\t\t\tcore.StartLevel();\n");
            foreach (var swap in swaps)
            {
                code.Append("\t\t\tyield return Swap(" + swap.Key.x + ", " + swap.Key.y + ", " + swap.Value.x + ", " + swap.Value.y + ");\n");
            }
            code.Append("\t\t\twhile (!core.EntitiesSettled) yield return null;\n");
            code.Append("\t\t\tEngine.LogAssert(round.movesMade == " + round.movesMade + ", \"moves made\");\n");
            for (var i = 0; i < round.objectiveProgress.Count; i++)
            {
                var objective = round.objectiveProgress[i];
                code.Append("\t\t\tEngine.LogAssert(round.objectiveProgress[" + i + "].currentAmount == " + objective.currentAmount
                    + ", \"" + objective + "\");\n");
            }
            code.Append("\t\t}\n\n");
            code.Append("\t\tIEnumerator Swap(int fromX, int fromY, int toX, int toY)\n\t\t{\n");
            code.Append("\t\t\twhile (!core.EntitiesSettled) yield return null;\n");
            code.Append("\t\t\tvar from = new IntVector2(fromX, fromY);\n\t\t\tvar to = new IntVector2(toX, toY);\n");
            code.Append("\t\t\texecuteMove.ExecuteSwap(grid.GetItem(from), grid.GetItemIfValid(to), from, to);\n");
            code.Append("\t\t\tyield return null;\n\t\t}\n\t}\n}\n");
            return code.ToString();
        }
    }
}
