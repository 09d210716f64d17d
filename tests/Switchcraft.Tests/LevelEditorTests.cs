using System.IO;
using File = System.IO.File;
using PuzzleCore;
using Switchcraft.Host;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>E1-E4: the level editor, started from its own scene on a copy of the game's levels folder (the
    /// folder of the last edited level, as the editor keeps it in PlayerPrefs).</summary>
    public class LevelEditorTests : Player
    {
        string folder => Path.Combine(Application.persistentDataPath, "levels");

        void OpenEditor(string level)
        {
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(Resources.path, "Levels", "levels")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            PlayerPrefs.SetString(LevelEditorLevels.LAST_EDITED_LEVEL, Path.Combine(folder, level + ".json"));
            PlayerPrefs.Save();
            Program.Start("LevelEditor");
        }

        string Saved(string id) => File.ReadAllText(Path.Combine(folder, id + ".json"));

        void Click(string name)
        {
            Assert.Equal("", Program.Click(name));
            Run(0.1f);
        }

        [Fact]
        public void OpensTheLastEditedLevelAndKeepsTheFolderList()
        {
            OpenEditor("level2");

            Assert.Contains("levelDropdown/Label:  2. level2", Program.Show());
            Assert.Contains("objective Gem Blue: 0/15", Program.Show());
            Click("nextLevelButton");
            Assert.Contains("levelDropdown/Label:  3. level3", Program.Show());
            Click("duplicateLevelButton");
            Click("editLevelIdButton");
            TextEntry.Type("level4");
            TextEntry.Submit();
            Click("activeToggle");
            Click("saveButton");
            Assert.Contains("levelDropdown/Label:  4. level4", Program.Show());
            Assert.Contains("\"id\": \"level4\"", Saved("level4"));
            Click("previousLevelButton");
            Click("deleteLvlButton");
            Assert.True(File.Exists(Path.Combine(folder, "level3.json")));
            Click("deleteLvlButton");

            Assert.False(File.Exists(Path.Combine(folder, "level3.json")));
            var list = JsonUtility.FromJson<Levels>(File.ReadAllText(Path.Combine(folder, "_levellist.json")));
            Assert.Equal(new[] { "level1", "level2", "level4" }, list.list.ConvertAll(l => l.id));
            Assert.True(list.list[2].active);
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void PaintsAStrokeOnTheBoardAndUndoesAndRedoesIt()
        {
            OpenEditor("level1");

            Click("Gem BrushGroup Button/button");
            Click("BrushGroupPanel/next");
            Click("BrushGroupPanel/next");
            Click("BrushGroupPanel/next");
            Assert.Contains("BrushGroupPanel/brushName: Gem 3", Program.Show());
            Program.Swap(0, 0, 1, 0);
            Run(0.1f);
            Assert.Contains("   0 |  o3  o3   o   o", Program.Show());
            Click("undoButton");
            Assert.Contains("   0 |   o   o   o   o", Program.Show());
            Click("redoButton");
            Assert.Contains("   0 |  o3  o3   o   o", Program.Show());
            Click("saveButton");

            Assert.Contains("\" o3 | o3 |  o |  o |  o |  o |  o \"", Saved("level1"));
        }

        [Fact]
        public void LevelSettingsGoIntoTheSavedLevel()
        {
            OpenEditor("level1");

            Click("LevelEditorMovesView/input");
            TextEntry.Type("12");
            TextEntry.Submit();
            Click("possibleObjectivesDropdown");
            Click("Item 0: BackgroundField");
            Click("LevelEditorObjectivesListView/addButton");
            Click("SpawningSetsEditorView/addButton");
            Click("verticalGroupWithLabelAndButtonTemplate/dropdownTemplate");
            Click("Item 1: FluidTrickling");
            Click("PreGameBooster BrushGroup Button/button");
            Program.Swap(0, 0, 1, 0);
            Run(0.1f);
            Click("saveButton");

            var level = JsonUtility.FromJson<Level>(Saved("level1"));
            Assert.Equal(12, level.moves);
            Assert.Equal("BackgroundField", level.objectives[1].type);
            Assert.Equal(new[] { 0, 1 }, level.spawningSets.ConvertAll(set => set.id));
            Assert.True(level.features.fluidTrickling);
            Assert.StartsWith("  X |  X |    |", level.preGameBoosters.invalidPositions[level.height - 1]);
        }

        [Fact]
        public void PlayTestsTheLevelInPlaceAndExportsItsUnitTest()
        {
            OpenEditor("level1");
            Click("Gem BrushGroup Button/button");
            Click("BrushGroupPanel/next");
            Program.Swap(0, 0, 1, 0);
            Program.Swap(3, 0, 3, 0);
            Click("BrushGroupPanel/next");
            Program.Swap(2, 0, 2, 0);
            Run(0.1f);

            Click("playButton");
            Run(1f);
            Program.Swap(2, 0, 3, 0);
            Run(3f);
            Assert.Contains("board, moves left 19", Program.Show());
            Assert.DoesNotContain("objective Gem Red: 0/12", Program.Show());
            Click("editButton");
            Assert.Contains("   0 |  o1  o1  o2  o1   o", Program.Show());
            Click("createUnitTestButton");
            Assert.Contains("public class Level_level1_Test : TestFixture", GUIUtility.systemCopyBuffer);
            Assert.Contains("yield return Swap(2, 0, 3, 0);", GUIUtility.systemCopyBuffer);
            Click("copyCodeToClipboardButton");

            Assert.StartsWith("\t\t\tLevel level = new Level", GUIUtility.systemCopyBuffer);
            Assert.Contains("\" o1 | o1 | o2 | o1 |  o |  o |  o \"", GUIUtility.systemCopyBuffer);
        }
    }
}
