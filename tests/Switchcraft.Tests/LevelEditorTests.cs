/*
 * Tests that drive the level editor scene through the inherited Player harness and check both its
 * screen text and the JSON files it writes. Most tests call OpenEditor first, which builds a
 * levels folder under persistentDataPath from the first three shipped levels, lets an optional
 * arrange step rewrite those files, points PlayerPrefs at one level and only then starts the
 * scene. The editor is then steered with Click, Key, TextEntry and Program.Swap, which paints on
 * the board in edit mode and swaps gems in play mode. Assertions read Program.Show for the visible
 * state, and Saved, List or the log for what ended up on disk or went wrong.
 */
using System.IO;
using System.Linq;
using File = System.IO.File;
using PuzzleCore;
using Switchcraft.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The level editor, started from its own scene on a copy of the game's levels folder (the
    /// folder of the last edited level, as the editor keeps it in PlayerPrefs).</summary>
    public class LevelEditorTests : Player
    {
        /// <summary>
        /// Recomputed on each access; every helper below resolves a level id to "&lt;id&gt;.json"
        /// inside this folder.
        /// </summary>
        string folder => Path.Combine(Application.persistentDataPath, "levels");

        /// <summary>The editor on a folder of the first three shipped levels and their list.</summary>
        void OpenEditor(string level, System.Action arrange = null)
        {
            // File.Copy below is called without overwrite and throws if a target exists, so the
            // folder must not already hold these level files.
            Directory.CreateDirectory(folder);
            var shipped = Path.Combine(Resources.path, "Levels", "levels");
            var list = JsonUtility.FromJson<Levels>(File.ReadAllText(Path.Combine(shipped, "_levellist.json")));
            // Keeps at most the first three entries, and the loop below copies exactly the files
            // this trimmed list names.
            list.list = list.list.Take(3).ToList();
            File.WriteAllText(Path.Combine(folder, "_levellist.json"), JsonUtility.ToJson(list, true));
            foreach (var id in list.list) File.Copy(Path.Combine(shipped, id.id + ".json"), Path.Combine(folder, id.id + ".json"));
            // Runs after the files exist, so arrange can read, edit or delete them with Saved and
            // Edit, and before the scene starts, so the editor loads the changed state.
            arrange?.Invoke();
            // Save flushes the preference before Program.Start, because the editor reads the last
            // edited level when it opens.
            PlayerPrefs.SetString(LevelEditorLevels.LAST_EDITED_LEVEL, Path.Combine(folder, level + ".json"));
            PlayerPrefs.Save();
            Program.Start("LevelEditor");
        }

        string Saved(string id) => File.ReadAllText(Path.Combine(folder, id + ".json"));

        /// <summary>
        /// Round-trips the level through JsonUtility and writes it back pretty-printed, so only
        /// what Level serializes survives the edit.
        /// </summary>
        void Edit(string id, System.Action<Level> change)
        {
            var level = JsonUtility.FromJson<Level>(Saved(id));
            change(level);
            File.WriteAllText(Path.Combine(folder, id + ".json"), JsonUtility.ToJson(level, true));
        }

        void Click(string name)
        {
            // Program.Click returns an empty string on success, and any other text fails the test;
            // the 0.1 s run then lets the UI react before the next step.
            Assert.Equal("", Program.Click(name));
            Run(0.1f);
        }

        /// <summary>
        /// Unlike Click, this advances no time, so the following checks see the key's effect right
        /// away.
        /// </summary>
        static void Key(string key) => Assert.Equal("", Program.Key(key));

        Levels List() => JsonUtility.FromJson<Levels>(File.ReadAllText(Path.Combine(folder, "_levellist.json")));

        [Fact]
        public void OpensTheLastEditedLevelAndKeepsTheFolderList()
        {
            OpenEditor("level2");

            Assert.Contains("levelDropdown/Label:  2. level2", Program.Show());
            Assert.Contains("objective Gem Blue: 0/15", Program.Show());
            Click("nextLevelButton");
            Assert.Contains("levelDropdown/Label:  3. level3", Program.Show());
            // Duplicates level3 and renames the copy to level4 before saving it.
            Click("duplicateLevelButton");
            Click("editLevelIdButton");
            TextEntry.Type("level4");
            TextEntry.Submit();
            Click("activeToggle");
            Click("saveButton");
            Assert.Contains("levelDropdown/Label:  4. level4", Program.Show());
            Assert.Contains("\"id\": \"level4\"", Saved("level4"));
            Click("previousLevelButton");
            // The first delete click leaves level3.json in place, as the next assertion checks;
            // only the second click removes it.
            Click("deleteLvlButton");
            Assert.True(File.Exists(Path.Combine(folder, "level3.json")));
            Click("deleteLvlButton");

            Assert.False(File.Exists(Path.Combine(folder, "level3.json")));
            var list = List();
            // The deleted level drops out of the saved list and the new level4 follows level2,
            // with the flag set by activeToggle kept in its entry.
            Assert.Equal(new[] { "level1", "level2", "level4" }, list.list.ConvertAll(l => l.id));
            Assert.True(list.list[2].active);
            // log comes from Player; any entry starting with "Exception" fails the test even when
            // the screen looked right.
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void PaintsAStrokeOnTheBoardAndUndoesAndRedoesIt()
        {
            OpenEditor("level1");

            Click("Gem BrushGroup Button/button");
            // Three steps past the group's first brush reach "Gem 3", as the next assertion
            // confirms.
            Click("BrushGroupPanel/next");
            Click("BrushGroupPanel/next");
            Click("BrushGroupPanel/next");
            Assert.Contains("BrushGroupPanel/brushName: Gem 3", Program.Show());
            // In edit mode a swap acts as a paint stroke from (0,0) to (1,0), so both cells take
            // the brush and row 0 reads o3 o3.
            Program.Swap(0, 0, 1, 0);
            Run(0.1f);
            Assert.Contains("   0 |   o3   o3    o    o", Program.Show());
            Click("undoButton");
            Assert.Contains("   0 |    o    o    o    o", Program.Show());
            Click("redoButton");
            Assert.Contains("   0 |   o3   o3    o    o", Program.Show());
            Click("saveButton");

            // The saved row has seven cells, and only the two painted ones carry o3.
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
            // "#2" names the second control with the same path, here the dropdown added next to
            // the first one.
            Click("verticalGroupWithLabelAndButtonTemplate/dropdownTemplate#2");
            Click("Item 2: swipeDirection");
            Click("PreGameBooster BrushGroup Button/button");
            Program.Swap(0, 0, 1, 0);
            Run(0.1f);
            Click("saveButton");

            var level = JsonUtility.FromJson<Level>(Saved("level1"));
            Assert.Equal(12, level.moves);
            Assert.Equal("BackgroundField", level.objectives[1].type);
            // Adding a spawning set beside the existing one gives ids 0 and 1.
            Assert.Equal(new[] { 0, 1 }, level.spawningSets.ConvertAll(set => set.id));
            Assert.True(level.features.fluidTrickling);
            Assert.Equal(TricklingMode.swipeDirection, level.tricklingConfig.tricklingMode);
            // Board row 0 is stored last: with the stroke at y=0, its two X marks land in
            // invalidPositions[height - 1].
            Assert.StartsWith("  X |  X |    |", level.preGameBoosters.invalidPositions[level.height - 1]);
        }

        /// <summary>Paints red, red, yellow, red on the bottom row: swapping its last two cells makes a match.</summary>
        void PaintAMatchInOneSwap()
        {
            Click("Gem BrushGroup Button/button");
            Click("BrushGroupPanel/next");
            // A stroke from (0,0) to (1,0) plus the one-cell stroke at (3,0) paint with brush 1;
            // after the next brush, (2,0) gets brush 2, giving o1 o1 o2 o1, so swapping cells 2
            // and 3 lines up three o1.
            Program.Swap(0, 0, 1, 0);
            Program.Swap(3, 0, 3, 0);
            Click("BrushGroupPanel/next");
            Program.Swap(2, 0, 2, 0);
            Run(0.1f);
        }

        [Fact]
        public void PlayTestsTheLevelInPlaceAndExportsItsUnitTest()
        {
            OpenEditor("level1");
            PaintAMatchInOneSwap();

            Click("playButton");
            // One second lets play mode start before the swap is sent.
            Run(1f);
            Program.Swap(2, 0, 3, 0);
            Run(3f);
            // The one swap costs a move and its match clears the objective text that was shown
            // before.
            Assert.Contains("board, moves left 19", Program.Show());
            Assert.DoesNotContain("objective Gem Red: 0/12", Program.Show());
            Click("editButton");
            // Returning to edit mode shows the board as painted, not as it stood after the match.
            Assert.Contains("   0 |   o1   o1   o2   o1    o", Program.Show());
            Click("createUnitTestButton");
            Assert.Contains("public class Level_level1_Test : TestFixture", Program.Show());
            Assert.Contains("yield return Swap(2, 0, 3, 0);", Program.Show());
            Click("copyCodeToClipboardButton");

            Assert.Contains("clipboard: \t\t\tLevel level = new Level", Program.Show());
            Assert.Contains("\" o1 | o1 | o2 | o1 |  o |  o |  o \"", Program.Show());
        }

        [Fact]
        public void APlayTestStartsOnceAnObjectiveWasAdded()
        {
            OpenEditor("level1");
            Click("possibleObjectivesDropdown");
            Click("Item 2: Box");
            Click("LevelEditorObjectivesListView/addButton");
            Click("playButton");
            Run(1f);

            // editButton appears only once play mode is running.
            Assert.Contains("[LevelEditorActions/editButton]", Program.Show());
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void APlayTestPlacesAHiddenShapeMarkedForARandomSpot()
        {
            OpenEditor("level1", () => Edit("level1", l => l.fields[2] = " R1b0 | R1b0 |    |    |    |    |    "));
            Click("playButton");
            Run(1f);

            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
            // Shape 1 gets two hidden positions, the same count as the cells marked in the edited
            // row.
            Assert.Equal(2, PuzzleCore.Injector.Get<HiddenShape>().hiddenShapes[1].hiddenPositions.Count);
        }

        [Fact]
        public void AMultiTileBlockerOfOneTileBreaksWhenItsNeighbourMatches()
        {
            OpenEditor("level1", () => Edit("level1", l =>
            {
                // Clears all eight cover rows, then puts one m1 cover at row 6, column 1, whose
                // item cell is left empty.
                l.covers = System.Linq.Enumerable.Repeat("    |    |    |    |    |    |    ", 8).ToArray();
                l.covers[6] = "    | m1 |    |    |    |    |    ";
                l.items[6] = "  o |    |  o |  o |  o |  o |  o ";
                // Row 7 is board row 0: swapping cells 2 and 3 gives o1 o1 o1 in columns 0 to 2,
                // directly below the cover at column 1.
                l.items[7] = " o1 | o1 | o2 | o1 | o3 | o4 | o5 ";
            }));
            // "m:." marks the blocker on the edit board; after the match no "m:" remains on
            // screen.
            Assert.Contains("m:.", Program.Show());
            Click("playButton");
            Run(1f);
            Program.Swap(2, 0, 3, 0);
            Run(5f);

            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
            Assert.DoesNotContain("m:", Program.Show());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RowsTricklingSidewaysCloseAGapAllAtOnceAsColumnsTricklingDownDo(bool left)
        {
            // For the left case, mirrors a row's cells and turns the s0:r marks into s0:l, so both
            // variants run on the same board.
            string Row(string row) => left ? string.Join("|", row.Split('|').Reverse()).Replace("s0:r", "s0:l") : row;
            OpenEditor("level1", () => Edit("level1", l =>
            {
                // Every row gets an s0 field in its edge column, and the items leave that column
                // empty.
                l.fields = Enumerable.Repeat(Row(" s0:r|    |    |    |    |    |    "), 8).ToArray();
                l.items = new[] { "    | o4 | o5 | o3 | o3 | o5 | o1 ", "    | o5 | o1 | o4 | o1 | o5 | o1 ", "    | o2 | o4 | o3 | o2 | o2 | o4 ",
                    "    | o2 | o5 | o4 | o4 | o1 | o3 ", "    | o5 | o1 | o5 | o1 | o5 | o5 ", "    | o3 | o3 | o1 | o4 | o3 | o2 ",
                    "    | o4 | o2 | o4 | o5 | o1 | o3 ", "    | o4 | o1 | o4 | o3 | o4 | o3 " }.Select(Row).ToArray();
            }));
            Click("playButton");
            Run(1f);
            var grid = PuzzleCore.Injector.Get<PuzzleCore.Grid>();
            // Counts empty item cells in the six columns other than the s0 column.
            int Gaps() => Enumerable.Range(left ? 0 : 1, 6).Sum(x => Enumerable.Range(0, 8).Count(y => grid.items[x, y] == null));
            // In the right case, swapping (5,2) and (6,2) puts o3 at the bottom three cells of
            // column 6 (items rows 5, 6 and 7), so exactly three gems clear; the mirrored board
            // does the same in column 0.
            Program.Swap(left ? 1 : 5, 2, left ? 0 : 6, 2);
            // Steps one frame at a time for at most 60 frames, until the match leaves the first
            // gaps.
            for (int frame = 0; frame < 60 && Gaps() == 0; frame++) Run(1 / 60f);
            Assert.Equal(3, Gaps());
            Run(1 / 60f);

            // A single further frame must close all three gaps together.
            Assert.Equal(0, Gaps());
        }

        [Fact]
        public void LoadingListsTheFolderLevelsTheListLacksSkipsWhatIsNoLevelAndDropsTheOnesWithoutAFile()
        {
            OpenEditor("level1", () =>
            {
                // Adds a file that is not JSON, removes level2's file while the list still names
                // it, and adds a level file under a new id.
                File.WriteAllText(Path.Combine(folder, "notes.json"), "{ not json");
                File.Delete(Path.Combine(folder, "level2.json"));
                File.WriteAllText(Path.Combine(folder, "bonus.json"), Saved("level1").Replace("\"level1\"", "\"bonus\""));
            });

            // Only bonus is reported as added; notes.json is skipped without an alert entry.
            Assert.Contains("AlertView/label: Added Levels to List: / bonus", Program.Show());
            Click("AlertView/okButton");
            Assert.DoesNotContain("AlertView/label", Program.Show());
            Click("levelDropdown");
            var screen = Program.Show();
            // With level2 dropped, the dropdown renumbers level3 as 2 and appends bonus as 3.
            Assert.Contains("Item 1:  2. level3", screen);
            Assert.Contains("Item 2:  3. bonus", screen);
            Assert.DoesNotContain("level2", screen);
        }

        [Fact]
        public void SavingKeepsAnUnchangedIdsFileAndRefusesAnInvalidLevel()
        {
            OpenEditor("level1");

            Click("editLevelIdButton");
            // Submitting the id dialog unchanged must not rename or drop the level.
            TextEntry.Submit();
            Click("saveButton");
            Assert.True(File.Exists(Path.Combine(folder, "level1.json")));
            Assert.Contains("level1", List().list.ConvertAll(l => l.id));
            var saved = Saved("level1");
            // Six removals leave spawning set 0 without entries, which the save check then
            // reports.
            for (int i = 0; i < 6; i++) Click("entryViewTemplate/removeButton");
            Click("saveButton");

            Assert.Contains("SpawningSet 0 has no entries.", Program.Show());
            // A refused save leaves the file exactly as the previous save wrote it.
            Assert.Equal(saved, Saved("level1"));
        }

        [Fact]
        public void BrushesClearTheBoardAndAddRowsAndColumns()
        {
            OpenEditor("level3");

            Click("Clear BrushGroup Button/button");
            // Clear board empties every cell, and the undo below brings the board back before rows
            // are added.
            Click("BrushGroupPanel/clearBoard");
            Assert.DoesNotContain(" o ", Program.Show());
            Click("undoButton");
            Click("Add Row/Column BrushGroup Button/button");
            Program.Swap(0, 0, 0, 0);
            Run(0.1f);
            // The new line ending pins row 0 to exactly six empty cells, while the old row 0 moves
            // up to row 1.
            Assert.Contains("   0 |    .    .    .    .    .    ." + System.Environment.NewLine, Program.Show());
            Assert.Contains("   1 |    o    o    o    o    o    o", Program.Show());
            Click("BrushGroupPanel/next");
            // The next brush adds a column: after it, row 2 reads one empty cell followed by six
            // gems.
            Program.Swap(0, 2, 0, 2);
            Run(0.1f);

            Assert.Contains("   2 |    .    o    o    o    o    o    o", Program.Show());
        }

        [Fact]
        public void KeysPickBrushesAndUndoOrRedoStrokes()
        {
            OpenEditor("level1");

            // G picks the gem brush group and Alpha digits pick a brush in it; Alpha0 returns to
            // the plain "Gem" brush.
            Key("G");
            Key("Alpha3");
            Assert.Contains("BrushGroupPanel/brushName: Gem 3", Program.Show());
            Key("Alpha0");
            Assert.Contains("BrushGroupPanel/brushName: Gem ", Program.Show());
            Assert.DoesNotContain("Gem 3", Program.Show());
            Key("Alpha2");
            Program.Swap(0, 0, 0, 0);
            Run(0.1f);
            Assert.Contains("   0 |   o2    o", Program.Show());
            // Z undoes the last stroke and shift+Z redoes it.
            Key("Z");
            Assert.Contains("   0 |    o    o", Program.Show());
            Key("shift+Z");

            Assert.Contains("   0 |   o2    o", Program.Show());
        }

        [Fact]
        public void AutoAmountsCountThePaintedBoardAndASpawningSetInUseStays()
        {
            OpenEditor("level1");

            Click("possibleObjectivesDropdown");
            Click("Item 40: SpreadingField");
            Click("LevelEditorObjectivesListView/addButton");
            // The added objective starts at 0/0 and counts cells painted with BackgroundField, so
            // the two-cell stroke makes it 0/2.
            Assert.Contains("objective SpreadingField None: 0/0", Program.Show());
            Click("BackgroundField BrushGroup Button/button");
            Program.Swap(0, 0, 1, 0);
            Run(0.1f);
            Assert.Contains("objective SpreadingField None: 0/2", Program.Show());
            // The painted cells use spawning set 0, so removing it is refused and the set stays
            // selected.
            Click("SpawningSetsEditorView/removeButton");

            Assert.Contains("Grid contains spawner that use this spawning set.", Program.Show());
            Assert.Contains("dropdown/Label: SpawningSet 0", Program.Show());
        }

        [Fact]
        public void CommentsAreKeptPerLevelBesideTheLevels()
        {
            OpenEditor("level2");

            Click("commentLevelPanel");
            Click("commentInput");
            TextEntry.Type("Too hard");
            // Saves the comment for level2 only; level3 then opens with an empty input.
            Click("commentEditView/saveButton");
            Click("nextLevelButton");
            Click("commentLevelPanel");
            Assert.Equal("", Object.FindObjectOfType<CommentLevelEditView>().commentInput.text);
            Click("commentEditView/closeButton");
            Click("previousLevelButton");
            Click("commentLevelPanel");

            Assert.Equal("Too hard", Object.FindObjectOfType<CommentLevelEditView>().commentInput.text);
            // Comments go into levelcomments.json in the levels folder, which holds one entry, for
            // level2.
            var comments = JsonUtility.FromJson<LevelCommentList>(File.ReadAllText(Path.Combine(folder, "levelcomments.json")));
            Assert.Equal("level2", comments.levels.Single().id);
        }

        [Fact]
        public void AWonPlayTestShowsTheMovesLeftReturnsToEditingAndItsUnitTestAssertsWhatItEndedWith()
        {
            OpenEditor("level1");
            PaintAMatchInOneSwap();
            Click("prefab/inputField");
            // The value 3 reappears below as currentAmount in the generated unit test.
            TextEntry.Type("3");
            TextEntry.Submit();

            Click("playButton");
            Run(1f);
            Program.Swap(2, 0, 3, 0);
            Run(5f);

            var screen = Program.Show();
            // A won play test shows the moves left, then returns to edit mode with playButton back
            // and the painted board restored.
            Assert.Contains("AlertView/label: Level won! / Moves Left: 19", screen);
            Assert.Contains("[LevelEditorActions/playButton]", screen);
            Assert.Contains("   0 |   o1   o1   o2   o1    o", screen);
            Click("createUnitTestButton");
            // createUnitTestButton alone puts the generated code into the clipboard buffer.
            Assert.Contains("round.movesMade == 1,", GUIUtility.systemCopyBuffer);
            Assert.Contains("currentAmount == 3,", GUIUtility.systemCopyBuffer);
        }

        [Fact]
        public void WithoutAFolderTheEditorSavesIntoTheConfigLevelsFolderOnceItExists()
        {
            // Starts without OpenEditor, so no levels folder or list is prepared for this run.
            Program.Start("LevelEditor");
            var levels = Path.Combine(Application.persistentDataPath, "Config", "levels");

            Assert.Contains("levelDropdown/Label:  1. _1", Program.Show());
            Click("saveButton");
            // While Config/levels is missing, saving creates neither that folder nor a list file.
            Assert.False(Directory.Exists(levels));
            Assert.False(File.Exists(LevelEditorLevels.LEVEL_LIST_NAME));
            Directory.CreateDirectory(levels);
            Click("saveButton");

            Assert.True(File.Exists(Path.Combine(levels, "_1.json")));
            // Once the folder exists, the save writes _1.json there and records that path as the
            // last edited level.
            Assert.Equal(Path.Combine(levels, "_1.json"), PlayerPrefs.GetString(LevelEditorLevels.LAST_EDITED_LEVEL));
        }

        [Fact]
        public void ANewLevelIsSavedWithDefaultObjectsAndEmptyListsWhereNothingWasSet()
        {
            OpenEditor("level1");

            // The new level is saved under the id levels_2.
            Click("newLevelButton");
            Click("saveButton");

            var saved = Saved("levels_2");
            // Saved JSON holds no null values; fields that were never set are written as defaults
            // or empty lists.
            Assert.DoesNotContain("null", saved);
            Assert.NotNull(JsonUtility.FromJson<Level>(saved).preGameBoosters.invalidPositions);
        }
    }
}
