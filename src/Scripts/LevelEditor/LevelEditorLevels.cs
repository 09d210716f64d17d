/*
 * Keeps the level editor's list of levels in step with a folder of level JSON files and a list
 * file in it. It turns the editor grid into level data, writes it to disk, and can also render it
 * as C# source. LoadLevels reads or creates the list file, adds level files it finds on disk and
 * drops entries whose file is gone, then selects the last edited level. Changing the selection
 * through SetLevelIndex first writes the grid back into the current level, and levels load from
 * their file only when first selected. Save and SaveAll run as chained coroutines, so a failed
 * write can stop the chain or ask the user for another folder, while the path of the last edited
 * level, kept in PlayerPrefs, both records the editing position and sets the save folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SFB;
using Alsanor.Coroutines;
using Alsanor.NativeShare;

namespace PuzzleCore {
    public class LevelEditorLevels : Model {
        /// <summary>
        /// Collaborators supplied by the injector: the grid being edited, event hooks for
        /// validation and entity serialization, and the views that show alerts, the level dropdown
        /// and the save location.
        /// </summary>
        [Inject]
        Configuration config;

        [Inject]
        Grid grid;

        [Inject]
        Events events;

        [Inject]
        LevelEditorObjectivesListView objectivesListView;

        [Inject]
        AlertView alertView;

        [Inject]
        LevelEditorActions levelEditorActions;

        [Inject]
        NativeShareService nativeShareService;

        [Inject]
        InitTricklingAreas initTricklingAreas;

        /// <summary>
        /// Every known level in list order, with the file name of the level being edited; this is
        /// what SaveLevelsList writes to the list file.
        /// </summary>
        public Levels levels = new Levels();
        /// <summary>
        /// Entry of the selected level; SetLevelIndex replaces it, and SerializeLevel compares
        /// fresh JSON against its cached json to decide dirtiness.
        /// </summary>
        public LevelId currentLevelId = new LevelId();
        public int currentLevelIndex;
        /// <summary>
        /// PlayerPrefs key holding the full file path of the last level set as current or saved.
        /// </summary>
        public const string LAST_EDITED_LEVEL = "LAST_EDITOR_LEVEL";
        /// <summary>
        /// File name of the level list inside the save folder; LoadLevels skips it when scanning
        /// for level files.
        /// </summary>
        public const string LEVEL_LIST_NAME = "_levellist.json";

        /// <summary>
        /// Backing folder for SaveDir; set directly by LoadFrom, by the folder prompt in Save, and
        /// by the LastEditedLevel setter.
        /// </summary>
        string saveDir;

        /// <summary>
        /// Reading gives the stored path, which is empty when the key was never set.
        /// </summary>
        public static string LastEditedLevel {
            get => UnityEngine.PlayerPrefs.GetString (LAST_EDITED_LEVEL);
            // Storing a path also points the live instance's save folder at that file's directory,
            // so the next save writes next to the level just recorded.
            set {
                UnityEngine.PlayerPrefs.SetString (LAST_EDITED_LEVEL, value);
                if (Injector.Has<LevelEditorLevels> ()) {
                    Injector.Get<LevelEditorLevels> ().saveDir = Path.GetDirectoryName (value);
                }
            }
        }

        /// <summary>
        /// Resolved on demand: with no folder set yet it falls back to the directory of the last
        /// edited level, but only if that directory still exists.
        /// </summary>
        public string SaveDir {
            get {
                if (string.IsNullOrEmpty (saveDir)) {
                    string dir = null;
                    if (!string.IsNullOrEmpty (LastEditedLevel)) {
                        dir = Path.GetDirectoryName (LastEditedLevel);
                    }
                    if (dir != null && Directory.Exists (dir)) {
                        saveDir = dir;
                        UpdateLocationInUI ();
                    }
                }
                // Callers get an empty string rather than null, so Path.Combine yields bare
                // relative names such as "Level_1.json" when no folder is known.
                return saveDir ?? string.Empty;
            }
        }

        string SaveDirName => Path.GetFileName (SaveDir);
        public string ListLocation => Path.Combine (SaveDir, LEVEL_LIST_NAME);
        public int Count => levels.list.Count;

        /// <summary>
        /// Reads the list file and reconciles it with the folder contents, then selects the last
        /// edited level, or the first level when that one is not in the list.
        /// </summary>
        public void LoadLevels () {
            if (File.Exists (ListLocation)) {
                try {
                    // Overwrites the existing Levels instance in place, so anything holding a
                    // reference to it sees the loaded data.
                    UnityEngine.JsonUtility.FromJsonOverwrite (File.ReadAllText (ListLocation), levels);
                    UpdateLocationInUI ();
                } catch (Exception e) {
                    alertView.Show (string.Format ("Could not load levels (Error: {0}).", e.Message));
                }
            } else if (!string.IsNullOrEmpty (SaveDir)) {
                AddNewLevel ();
                Coroutines.Start (alertView.ShowAndWait (string.Format (
                    "No {0} exist at {1}. Continue to create one.",
                    LEVEL_LIST_NAME, new DirectoryInfo (saveDir).FullName))
                    .ContinueWith (() => {
                        levels.list.RemoveAt (0);
                        File.WriteAllText (ListLocation, UnityEngine.JsonUtility.ToJson (new LevelList ()));
                        LoadLevels ();
                    })
                );
                return;
            }
            // Reconciliation: every json file in the folder that is not listed and parses as a
            // level is appended, and every entry whose file no longer exists is removed; both
            // changes are reported in alerts.
            if (Directory.Exists (SaveDir)) {
                var addedLevels = new List<string> ();
                var removedLevels = new List<string> ();
                foreach (var path in Directory.GetFiles (SaveDir, "*.json")) {
                    if (path == ListLocation) {
                        continue;
                    }
                    var id = Path.GetFileNameWithoutExtension (path);
                    // Entries are matched by file name without extension, so "Forest_3.json"
                    // matches the id "Forest_3".
                    if (levels.list.FindIndex (l => l.id == id) == -1) {
                        var levelId = new LevelId { id = id };
                        if (IsValidLevel (path, out levelId.level)) {
                            levels.list.Add (levelId);
                            addedLevels.Add (levelId.id);
                        }
                    }
                }
                // Iterating backwards keeps the remaining indices valid while entries are removed.
                for (var i = levels.list.Count -1; i >= 0; i--) {
                    var levelId = levels.list[i];
                    if (!File.Exists (GetLevelPath (levelId.id))) {
                        removedLevels.Add (levelId.id);
                        levels.list.RemoveAt (i);
                    }
                }
                if (addedLevels.Count > 0) {
                    alertView.Show ("Added Levels to List:\n" + string.Join ("\n", addedLevels.ToArray ()));
                }
                if (removedLevels.Count > 0) {
                    alertView.Show ("Removed Levels from List:\n" + string.Join ("\n", removedLevels.ToArray ()));
                }
            }
            var lastId = 0;
            // When the remembered file is not in the list FindIndex gives -1, which SetLevelIndex
            // clamps to 0.
            if (LastEditedLevel != null) {
                var id = Path.GetFileNameWithoutExtension (LastEditedLevel);
                lastId = levels.list.FindIndex (l => l.id == id);
            }
            SetLevelIndex (lastId, false);
        }

        public static bool IsValidLevel (string assetPath) => IsValidLevel (assetPath, out Level level);

        /// <summary>
        /// A file counts as a level when it has the .json extension, parses as a Level and has a
        /// non-null id; parse exceptions are caught and reported as false with level set to null.
        /// </summary>
        public static bool IsValidLevel (string assetPath, out Level level) {
            level = null;
            if (Path.GetExtension (assetPath) != ".json") {
                return false;
            }
            try {
                level = UnityEngine.JsonUtility.FromJson<Level> (File.ReadAllText (assetPath));
            } catch (Exception) {
                level = null;
                return false;
            }
            return level != null && level.id != null;
        }

        public static bool IsValidLevelList (string assetPath) => IsValidLevelList (assetPath, out LevelList levelList);

        /// <summary>
        /// Same extension check for a level list; the result is valid when its levels field
        /// deserialized to non-null.
        /// </summary>
        public static bool IsValidLevelList (string assetPath, out LevelList levelList) {
            levelList = null;
            if (Path.GetExtension (assetPath) != ".json") {
                return false;
            }
            levelList = UnityEngine.JsonUtility.FromJson<LevelList> (File.ReadAllText (assetPath));
            return levelList.levels != null;
        }

        /// <summary>
        /// Shows the save folder relative to the project's Assets folder, or "&lt;Bundled&gt;"
        /// while no folder is set.
        /// </summary>
        void UpdateLocationInUI () {
            var location = saveDir != null ? saveDir : "<Bundled>";
            location = location.Replace (UnityEngine.Application.dataPath + Path.DirectorySeparatorChar, string.Empty);
            levelEditorActions.levelsLocation.text = location;
        }

        public List<LevelId> Ids => levels.list;

        /// <summary>
        /// Selects a level by position; when the index changes the grid is first written into the
        /// old level, and a failure there is shown as an alert instead of stopping the switch.
        /// </summary>
        public void SetLevelIndex (int index, bool serializePreviousLevel = true) {
            if (serializePreviousLevel && currentLevelIndex != index) {
                try {
                    SerializeCurrentLevel ();
                } catch (Exception e) {
                    alertView.Show ("Couldn't serialize previous level.\n" + e.Message);
                }
            }
            // An empty list gets a fresh level; AddNewLevel re-enters this method through
            // InsertNewLevelIntoList with one entry present.
            if (Count == 0) {
                AddNewLevel ();
                return;
            }
            // A negative index is raised to 0 before the entry is looked up.
            currentLevelIndex = Math.Min (Count, Math.Max (index, 0));
            currentLevelId = levels [currentLevelIndex];
            levels.currentlyEditing = currentLevelId.id;
            // Levels are loaded lazily: the cached JSON is used when present, otherwise the file
            // is read; a load failure leaves CurrentLevel null and shows an alert.
            if (CurrentLevel == null) {
                try {
                    if (currentLevelId.json == null) {
                        currentLevelId.json = File.ReadAllText (GetLevelPath (currentLevelId.id));
                    }
                    CurrentLevel = UnityEngine.JsonUtility.FromJson<Level> (currentLevelId.json);
                } catch (Exception e) {
                    alertView.Show (string.Format ("Level {0} could not be loaded ({1}).", currentLevelId.id, e.Message));
                }
            }
        }

        /// <summary>
        /// Toggling the flag marks the level dirty and refreshes the dropdown only when the value
        /// actually changes.
        /// </summary>
        public bool CurrentLevelActive {
            get => currentLevelId.active;
            set {
                if (currentLevelId.active != value) {
                    currentLevelId.active = value;
                    currentLevelId.level.dirty = true;
                    UpdateLevelDropdown ();
                }
            }
        }

        /// <summary>
        /// Assigning a level outside playback records its file path as the last edited level, which
        /// also moves the save folder to that path's directory.
        /// </summary>
        public Level CurrentLevel {
            get => currentLevelId.level;
            set {
                currentLevelId.level = value;
                if (!Engine.isPlayback && value != null) {
                    LastEditedLevel = GetLevelPath (value.id);
                }
            }
        }

        /// <summary>
        /// The rename is staged in newId; Save writes the file under the new name and deletes the
        /// old file afterwards.
        /// </summary>
        public void UpdateCurrentLevelId (string id) {
            currentLevelId.newId = id;
            currentLevelId.level.id = id;
            currentLevelId.level.dirty = true;
        }

        /// <summary>
        /// Example: with SaveDir "Levels" and id "Forest_3" this gives "Levels/Forest_3.json".
        /// </summary>
        string GetLevelPath (string id) => Path.Combine (SaveDir, id) + ".json";

        /// <summary>
        /// Swaps the selected level with the one delta places away, so -1 moves it up a place; a
        /// target outside the list leaves everything unchanged and returns false.
        /// </summary>
        public bool MoveLevelInList (int delta) {
            var newIndex = currentLevelIndex + delta;
            if (newIndex >= 0 && newIndex < levels.list.Count) {
                var swap = levels [currentLevelIndex];
                levels [currentLevelIndex] = levels [newIndex];
                levels [newIndex] = swap;
                // The moved entry now sits at newIndex, so selecting newIndex keeps the same level
                // selected after the grid is serialized into it.
                SetLevelIndex (newIndex);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts a level with 30 moves right after the selection, named after the folder and its
        /// new position; for folder "Forest", index 4 and ten levels, newIndex is 5 and the id is
        /// "Forest_6".
        /// </summary>
        public void AddNewLevel () {
            var newIndex = Math.Min (currentLevelIndex + 1, Count);
            var level = new Level {
                moves = 30,
                id = SaveDirName + '_' + (newIndex + 1)
            };
            InsertNewLevelIntoList (level, newIndex);
        }

        /// <summary>
        /// Builds a copy of the current level with the id suffix "_[copy]"; arrays and lists are
        /// new containers, objectives, spawning sets and tutorial texts get new instances, and
        /// entries inside the copied arrays are the same references.
        /// </summary>
        public void DuplicateCurrentLevel () {
            var oldLevel = CurrentLevel;
            var newLevel = new Level {
                moves = oldLevel.moves,
                covers = oldLevel.covers.ToArray (),
                fields = oldLevel.fields.ToArray (),
                globalSpawningConstraints = oldLevel.globalSpawningConstraints?.ToList (),
                height = oldLevel.height,
                id = oldLevel.id + "_[copy]",
                items = oldLevel.items.ToArray (),
                objectives = oldLevel.objectives.Select (o => new Objective (o)).ToArray (),
                spawningSets = oldLevel.spawningSets.Select (s => s.Clone ()).ToList (),
                tutorialSteps = oldLevel.tutorialSteps?.Select (t => new TutorialStep { text = t.text }).ToList (),
                width = oldLevel.width,
            };
            // Any public ICloneable field still null on the copy but set on the original is cloned
            // by reflection, so such fields are copied without being listed above.
            var cloneableFields = typeof (Level).GetFields (BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Where (f =>
                typeof (ICloneable).IsAssignableFrom (f.FieldType) &&
                f.GetValue (newLevel) == null &&
                f.GetValue (oldLevel) != null
            ).ToArray ();

            foreach (var cloneableField in cloneableFields) {
                cloneableField.SetValue (newLevel, ((ICloneable) cloneableField.GetValue (oldLevel)).Clone ());
            }

            InsertNewLevelIntoList (newLevel, currentLevelIndex + 1);
        }

        /// <summary>
        /// Finds a file name not yet on disk by numbering from 2: if "Forest_6.json" exists it
        /// tries "Forest_6 (2)", then "Forest_6 (3)", and so on; only existing files are checked,
        /// not other unsaved entries in the list.
        /// </summary>
        void InsertNewLevelIntoList (Level level, int newIndex) {
            int i = 0;
            var baseName = level.id;
            do {
                if (++i > 1) {
                    level.id = baseName + " (" + i + ")";
                }
            } while (File.Exists (GetLevelPath (level.id)));
            var levelId = new LevelId { id = level.id, level = level };
            levels.list.Insert (newIndex, levelId);
            SetLevelIndex (newIndex);
        }

        /// <summary>
        /// Removes the level file and its Unity .meta file, then rewrites the list file before
        /// fixing up the selection.
        /// </summary>
        public void DeleteCurrentLevel () {
            File.Delete (GetLevelPath (currentLevelId.id));
            File.Delete (GetLevelPath (currentLevelId.id) + ".meta");
            levels.list.RemoveAt (currentLevelIndex);
            SaveLevelsList (levels, ListLocation);
            // An empty list gets a new level at once so that something is always selected; when
            // the removed entry was last, the new last entry is selected.
            if (Count == 0) {
                AddNewLevel ();
            }
            if (currentLevelIndex >= Count) {
                SetLevelIndex (Count - 1);
            }
        }

        /// <summary>
        /// Validates and serializes the current level, and stops if validation reports errors.
        /// </summary>
        public void SaveCurrentLevel () {
            if (!SerializeCurrentLevel (validate: true)) {
                return;
            }
            // After a successful write the list file is saved; the last edited path and the
            // dropdown are updated after the save whatever its result.
            Coroutines.Start (Save (currentLevelId)
                .ContinueWith (saved => { if (saved) SaveLevelsList (levels, ListLocation); })
                .ContinueWith (() => LastEditedLevel = GetLevelPath (CurrentLevel.id))
                .ContinueWith (() => UpdateLevelDropdown ()));
        }

        /// <summary>
        /// Saves every dirty loaded level in list order as one chained coroutine; each save runs
        /// only if the one before it succeeded, so the first failure skips the rest and the list
        /// file is not written.
        /// </summary>
        public void SaveAll () {
            if (!SerializeCurrentLevel (validate: true)) {
                return;
            }
            IEnumerator<bool> coroutinesAll = null;
            foreach (var levelId in levels.list) {
                var level = levelId.level;
                if (level != null && level.dirty) {
                    if (coroutinesAll == null) {
                        coroutinesAll = Save (levelId);
                    } else {
                        coroutinesAll = coroutinesAll
                            .ContinueWith<bool, bool> (result => result ? Save (levelId) : Coroutines.Yield (false));
                    }
                }
            }
            if (coroutinesAll != null) {
                Coroutines.Start (coroutinesAll
                    .ContinueWith (result => {
                            if (result) {
                                SaveLevelsList (levels, ListLocation);
                            }
                        })
                    .ContinueWith (() => UpdateLevelDropdown ()));
            }
        }

        /// <summary>
        /// Yields true once the level file is written; yields false when no folder can be used or
        /// the user cancels the folder prompt.
        /// </summary>
        IEnumerator<bool> Save (LevelId levelId) {
            // With the configured folder missing, it falls back to Config/levels under
            // persistentDataPath, but only if that folder already exists.
            if (!Directory.Exists (SaveDir)) {
                string savePath = null;
                
                savePath = Path.Combine(
                    UnityEngine.Application.persistentDataPath,
                    Path.Combine ("Config", "levels")
                );
                    
                if(Directory.Exists(savePath)){
                    saveDir = savePath;
                } else {
                    return Coroutines.Yield (false);
                }
            }

            try {
                Directory.CreateDirectory (SaveDir);
                levelId.json = UnityEngine.JsonUtility.ToJson (levelId.level, true);
                // A staged rename is written under the new name first; the old file and its .meta
                // are deleted only after that write succeeds, and the entry then takes the new id.
                File.WriteAllText (GetLevelPath (levelId.newId ?? levelId.id), levelId.json);
                levelId.level.dirty = false;
                if (levelId.newId != null && levelId.newId != levelId.id) {
                    var oldFile = GetLevelPath (levelId.id);
                    File.Delete (oldFile);
                    File.Delete (oldFile + ".meta");
                    levelId.id = levelId.newId;
                    levelId.newId = null;
                }
                return Coroutines.Yield (true);
            }
            catch (Exception e) {
                // On a write error the user is asked for a different folder, unless the alert view
                // is already showing; a single chosen folder becomes the save folder and the same
                // level is saved there again.
                if (alertView && !alertView.gameObject.activeInHierarchy) {
                    return alertView.ShowAndWait (string.Format (
                        "Could not save levels at Path {0} (Error: {1}). Please select a valid save location.",
                        SaveDir, e.Message)).ContinueWith (() => {
                            var dirs = StandaloneFileBrowser.OpenFolderPanel ("Save Levels", SaveDir, false);
                            if (dirs != null && dirs.Length == 1 && !string.IsNullOrEmpty (dirs [0])) {
                                saveDir = dirs [0];
                                return Save (levelId);
                            }
                            return Coroutines.Yield (false);
                        }
                    );
                }
            }
            return Coroutines.Yield (false);
        }

        /// <summary>
        /// Set after the unsaved-changes warning so that the next LoadFrom call goes ahead without
        /// asking.
        /// </summary>
        bool askedBcUnsavedChanges;

        /// <summary>
        /// Asks for a folder and loads its levels; with unsaved changes the first call only warns,
        /// and calling it again opens the folder picker.
        /// </summary>
        public void LoadFrom () {
            if (!askedBcUnsavedChanges) {
                foreach (var levelId in levels.list) {
                    var level = levelId.level;
                    if (level != null && level.dirty) {
                        // A dirty current level counts only while the grid has a positive size in
                        // both dimensions; any other dirty level always triggers the warning.
                        if (level != CurrentLevel || (grid.size.x > 0 && grid.size.y > 0)) {
                            alertView.Show ("You have unsaved changes. Try again if you are sure that you don't want to save them.");
                            askedBcUnsavedChanges = true;
                            return;
                        }
                    }
                }
            }
            askedBcUnsavedChanges = false;
            var dirs = StandaloneFileBrowser.OpenFolderPanel ("Load Levels", SaveDir, false);
            if (dirs != null && dirs.Length == 1 && !string.IsNullOrEmpty (dirs [0])) {
                saveDir = dirs [0];
                LoadLevels ();
            }
        }

        /// <summary>
        /// Writes only entries whose level file exists next to the list file, so staged but unsaved
        /// levels stay out of the file.
        /// </summary>
        public static void SaveLevelsList (Levels levels, string listLocation) {
            var levelsToSave = new Levels ();
            foreach (var l in levels.list) {
                var filePath = Path.Combine (Path.GetDirectoryName (listLocation), l.id) + ".json";
                if (File.Exists (filePath)) {
                    levelsToSave.list.Add (l);
                }
            }
            File.WriteAllText (listLocation, UnityEngine.JsonUtility.ToJson (levelsToSave, true));
        }

        /// <summary>
        /// Serializes the current level without validation, uploads its JSON and opens the native
        /// share sheet with the returned URL; an empty URL results in an alert.
        /// </summary>
        public void Share () {
            SerializeCurrentLevel ();
            var json = UnityEngine.JsonUtility.ToJson (CurrentLevel, true);
            var name = Path.GetFileName (CurrentLevel.id);
            Coroutines.Start (
                Uploader.UploadAndGetUrl (json, name).OnComplete (url => {
                    if (!string.IsNullOrEmpty (url)) {
                        nativeShareService.Share (url, null, url, "Sharing " + name);
                    } else {
                        alertView.Show ("Failed to create a GitHub Gist. Are you online?");
                    }
                })
            );
        }

        /// <summary>
        /// With validate set, the event hooks and the trickling-area check fill one result; infos
        /// and warnings are only logged, errors are shown and logged and stop serialization with
        /// false.
        /// </summary>
        public bool SerializeCurrentLevel (bool validate = false) {
            if (validate) {
                var result = new LevelValidationResult ();
                events.ValidateLevel (CurrentLevel, grid, result);
                initTricklingAreas.ValidateLevel (CurrentLevel, result);
                if (result.hasInfos) {
                    Log.Info (ValidateDictToString ("LEVEL VALIDATION INFOS\n", result.infos));
                }
                if (result.hasWarnings) {
                    Log.Warning (ValidateDictToString ("LEVEL VALIDATION WARNINGS\n", result.warnings));
                }
                if (result.hasErrors) {
                    alertView.Show (ValidateDictToString ("LEVEL VALIDATION ERRORS\n", result.errors, true));
                    Log.Error (ValidateDictToString ("LEVEL VALIDATION ERRORS\n", result.errors));
                    return false;
                }
            }
            SerializeLevel (CurrentLevel, objectivesListView.possibleObjectives);
            return true;
        }

        /// <summary>
        /// Builds one line per feature key in sorted order, followed by its messages; the rich-text
        /// size, line-height and indent tags are added only for the alert view; an empty dictionary
        /// gives an empty string.
        /// </summary>
        string ValidateDictToString (string prefix, Dictionary<string, List<string>> dict, bool withFormatting = false) {
            var featureStyleStart = withFormatting ? "<size=90%><line-height=90%><indent=3%>" : string.Empty;
            var featureStyleEnd = withFormatting ? "</indent></line-height></size>" : string.Empty;
            var messageBlockStyleStart = withFormatting ? "<size=80%><line-height=80%>" : string.Empty;
            var messageBlockStyleEnd = withFormatting ? "</line-height></size>" : string.Empty;
            var messageLineStyleStart = withFormatting ? "-<indent=6%>" : string.Empty;
            var messageLineStyleEnd = withFormatting ? "</indent>" : string.Empty;
            return dict.Count > 0
                ? prefix + string.Join ("\n", dict.Keys.OrderBy (k => k).Select (k =>
                featureStyleStart + k + ":\n" + featureStyleEnd +
                messageBlockStyleStart + string.Join ("\n", dict [k].Select (
                    m => messageLineStyleStart + m + messageLineStyleEnd
                ).ToArray ()) + messageBlockStyleEnd
            ).ToArray ()) : string.Empty;
        }

        /// <summary>
        /// Copies the grid into the level: event hooks run first, then size and the three layers;
        /// objectives missing from the possible list are logged but kept.
        /// </summary>
        public void SerializeLevel (Level level, IEnumerable<Objective> possibleObjectives) {
            if (level == null) {
                return;
            }
            events.LevelEditorSerializeLevel (level);
            level.width = GetLengthInDimension (true);
            level.height = GetLengthInDimension (false);
            level.covers = SerializeLayer (grid.covers, level.width, level.height);
            level.items = SerializeLayer (grid.items, level.width, level.height);
            level.fields = SerializeLayer (grid.fields, level.width, level.height);
            foreach (var levelObjective in level.objectives) {
                if (possibleObjectives.All (o => o.type != levelObjective.type)) {
                    Log.ErrorFormat ("Objective {0} not listed in possible Objectives, can not be included!", levelObjective);
                }
            }
            var serializedLevel = UnityEngine.JsonUtility.ToJson (level, true);
            // Dirtiness is detected by comparing the JSON with the cached copy on the selected
            // entry, so an unchanged grid leaves the dirty flag and the dropdown alone.
            if (currentLevelId.json != serializedLevel) {
                level.dirty = true;
                currentLevelId.json = serializedLevel;
                UpdateLevelDropdown ();
            }
        }

        public void UpdateLevelDropdown () {
            levelEditorActions.UpdateLevelDropdown (Ids, currentLevelIndex);
        }

        /// <summary>
        /// Wraps the generated C# in a variable declaration and puts it on the system clipboard
        /// through a hidden TextEditor selection.
        /// </summary>
        public void CopyCodeToClipboard () {
            var code = "\t\t\tLevel level = " + GetLevelCode () + ";";
            var editor = new UnityEngine.TextEditor {
                text = code
            };
            editor.SelectAll ();
            editor.Copy ();
        }

        /// <summary>
        /// Produces a C# object initializer for the current grid and level settings; each section
        /// ends with ",\n", and since the features section is always emitted, the last two
        /// characters are replaced by a newline to drop the final comma.
        /// </summary>
        public string GetLevelCode () {
            var width = GetLengthInDimension (horizontal: true);
            var height = GetLengthInDimension (horizontal: false);
            var level = "new Level\n" +
                "\t\t\t{\n" +
                "\t\t\t\twidth = " + width + ",\n" +
                "\t\t\t\theight = " + height + ",\n";
            level += SerializeLayerToCode ("fields", grid.fields, width, height);
            level += SerializeLayerToCode ("items", grid.items, width, height);
            level += SerializeLayerToCode ("covers", grid.covers, width, height);
            level += SerializeObjectivesToCode (CurrentLevel.objectives);
            level += SerializeSpawningSetsToCode (CurrentLevel.spawningSets);
            level += SerializeGlobalConstraintsToCode (CurrentLevel.globalSpawningConstraints);
            level += SerializeFeaturesToCode (CurrentLevel.features);
            level = level.Substring (0, level.Length - 2) + "\n";
            level +=
                "\t\t\t}";
            return level;
        }

        /// <summary>
        /// A layer whose cells are all null is left out; otherwise each serialized row becomes a
        /// quoted string.
        /// </summary>
        string SerializeLayerToCode (string layerName, Entity[,] entities, int width, int height) {
            if (entities.All (a => a == null)) {
                return string.Empty;
            }
            var level = "\t\t\t\t" + layerName + " = new[]{\n";
            foreach (var line in SerializeLayer (entities, width, height)) {
                level += "\t\t\t\t\t\"" + line + "\",\n";
            }
            level += "\t\t\t\t},\n";
            return level;
        }

        /// <summary>
        /// Returns one string per row, topmost row first, with cells joined by '|'; every cell is
        /// padded to a common width of at least 4, widened to the longest serialized cell in the
        /// used area.
        /// </summary>
        public string[] SerializeLayer (Entity[,] entities, int width, int height, string useIfEmpty = null) {
            var result = new string[height];
            var entityStringWidth = 4;
            for (var y = height - 1; y >= 0; y--) {
                var lineEntities = entities.SliceRow (y).Take (width);
                if (lineEntities.Any ()) {
                    // Measuring with a four-space template pads short values to 4 and leaves
                    // longer ones untouched, so the maximum is the widest cell or 4.
                    var maxWidth = lineEntities.Max (e => SerializeEntity (e, "    ", useIfEmpty).Length);
                    if (maxWidth > entityStringWidth) {
                        entityStringWidth = maxWidth;
                    }
                }
            }
            var entityString = string.Empty.PadRight (entityStringWidth, ' ');
            for (var y = height - 1; y >= 0; y--) {
                var lineEntities = entities.SliceRow (y).Take (width);
                // Rows with no cells from the slice are filled with blank cells of the common
                // width.
                var lineEntityConfigs = lineEntities.Any () ?
                    lineEntities.Select (e => SerializeEntity (e, entityString, useIfEmpty)) :
                    Enumerable.Range (0, width).Select (c => entityString);
                // Row y goes to index height - y - 1, so for height 3 row 2 is stored first and
                // row 0 last.
                result [height - y - 1] = lineEntityConfigs.Aggregate ((e1, e2) => e1 + '|' + e2);
            }
            return result;
        }

        /// <summary>
        /// Event hooks may supply the text; otherwise it is the definition followed by the
        /// configuration, and a null entity becomes a blank cell.
        /// </summary>
        public string SerializeEntity (Entity e, string entityString = "    ", string useIfEmpty = null) {
            string value = null;
            if (e != null) {
                events.LevelEditorSerializeEntity (e, ref value);
                if (value == null) {
                    value = e.definition + (e.configuration ?? string.Empty);
                }
                if (string.IsNullOrEmpty (value) && useIfEmpty != null) {
                    value = useIfEmpty;
                }
                if (string.IsNullOrEmpty (value) && useIfEmpty != null) {
                    value = useIfEmpty;
                }
                // Short values are centered, with the extra space on the left: "A" in width 4 gets
                // ceil(3/2) = 2 spaces before and 1 after, giving "  A ".
                if (value.Length < entityString.Length) {
                    var padding = UnityEngine.Mathf.CeilToInt ((entityString.Length - value.Length) / 2f);
                    value = value.PadLeft (padding + value.Length).PadRight (entityString.Length);
                }
            } else {
                value = entityString;
            }
            return value;
        }

        /// <summary>
        /// Emits objectives as C# initializers; OnBeforeSerialize runs on each objective before its
        /// fields are read, and quotes in configString are doubled for the verbatim string literal.
        /// </summary>
        string SerializeObjectivesToCode (Objective[] objectives) {
            if (objectives.Length == 0) {
                return string.Empty;
            }
            var serializedObjectives = "\t\t\t\tobjectives = new Objective[]{\n";
            for (var i = 0; i < objectives.Length; i++) {
                var objective = objectives [i];
                objective.OnBeforeSerialize ();
                serializedObjectives += "\t\t\t\t\tnew Objective{\n";
                serializedObjectives += "\t\t\t\t\t\ttype = \"" + objective.type + "\",\n";
                serializedObjectives += "\t\t\t\t\t\ttargetAmount = " + objective.targetAmount + ",\n";
                serializedObjectives += "\t\t\t\t\t\tcolor = EntityColor." + objective.color + ",\n";
                serializedObjectives += "\t\t\t\t\t\tconfigString = @\"" + objective.configString.Replace ("\"", "\"\"") + "\",\n";
                serializedObjectives += "\t\t\t\t\t\tconfigType = \"" + objective.configType + "\"\n";
                serializedObjectives += "\t\t\t\t\t}";
                if (i < objectives.Length - 1) {
                    serializedObjectives += ",\n";
                }
            }
            serializedObjectives += "\n\t\t\t\t},\n";
            return serializedObjectives;
        }

        /// <summary>
        /// A single set equal to the default spawning set in moves, creation distance and entries
        /// is omitted, so the generated level relies on its default.
        /// </summary>
        string SerializeSpawningSetsToCode (List<SpawningSet> sets) {
            if (sets.Count == 0) {
                return string.Empty;
            }
            if (sets.Count == 1) {
                var set = sets [0];
                var defaultSet = DefaultSpawningSet.Create ();
                if (set.minMoves == defaultSet.minMoves &&
                    set.minMoveCreationDistance == defaultSet.minMoveCreationDistance &&
                    set.entries.SequenceEqual (defaultSet.entries)) {
                    return string.Empty;
                }
            }
            var result = "\t\t\t\tspawningSets = new List<SpawningSet>{\n";
            for (var i = 0; i < sets.Count; i++) {
                var set = sets [i];
                result += "\t\t\t\t\tnew SpawningSet{\n";
                result += "\t\t\t\t\t\tentries = new List<SpawningSet.Entry>{\n";
                for (int j = 0; j < set.entries.Count; j++) {
                    var entry = set.entries [j];
                    result += string.Format (
                        "\t\t\t\t\t\t\tnew SpawningSet.Entry {{definition = \"{0}\", configuration = \"{1}\", min = {2}, max = {3}}}{4}\n",
                        entry.definition, entry.configuration, entry.min, entry.max, j < set.entries.Count - 1 ? "," : string.Empty);
                }
                result += "\t\t\t\t\t\t},\n";
                result += "\t\t\t\t\t\tid = " + set.id + ",\n";
                result += "\t\t\t\t\t\tminMoves = " + set.minMoves + ",\n";
                result += "\t\t\t\t\t\tminMoveCreationDistance = " + set.minMoveCreationDistance + "\n";
                result += "\t\t\t\t\t}";
                if (i < sets.Count - 1) {
                    result += ",\n";
                }
            }
            result += "\n\t\t\t\t},\n";
            return result;
        }

        /// <summary>
        /// Emits nothing for a null or empty list; otherwise each constraint is written on one
        /// line, with a comma after all but the last.
        /// </summary>
        string SerializeGlobalConstraintsToCode (List<SpawningConstraint> constraints) {
            if (constraints == null || constraints.Count == 0) {
                return string.Empty;
            }
            var result = "\t\t\t\tglobalSpawningConstraints = new List<SpawningConstraint>{\n";
            for (var i = 0; i < constraints.Count; i++) {
                var constraint = constraints [i];
                result += string.Format (
                    "\t\t\t\t\tnew SpawningConstraint {{definition = \"{0}\", configuration = \"{1}\", min = {2}, max = {3}}}{4}\n",
                    constraint.definition, constraint.configuration, constraint.min, constraint.max, i < constraints.Count - 1 ? "," : string.Empty);
            }
            result += "\t\t\t\t},\n";
            return result;
        }

        /// <summary>
        /// Embeds the features as JSON inside a verbatim string, indenting continuation lines and
        /// doubling quotes so the literal stays valid.
        /// </summary>
        string SerializeFeaturesToCode (Features features) {
            var featuresJson = UnityEngine.JsonUtility.ToJson (features, true);
            featuresJson = featuresJson.Replace ("\n", "\n\t\t\t\t");
            featuresJson = featuresJson.Replace ("\"", "\"\"");
            var result = "\t\t\t\tfeatures = JsonUtility.FromJson<Features>(\n";
            result += "\t\t\t\t@\"" + featuresJson + "\"),\n";
            return result;
        }

        /// <summary>
        /// Extent of the used grid area: the largest extent over all layers in the chosen
        /// direction.
        /// </summary>
        int GetLengthInDimension (bool horizontal) {
            var totalMax = 0;
            for (var l = 0; l < Grid.layerCount; l++) {
                totalMax = Math.Max (totalMax, GetLengthInDimension ((Layer) l, horizontal));
            }
            return totalMax;
        }

        /// <summary>
        /// Scans from the far edge inward and returns one past the last column or row holding any
        /// entity; a layer with no entities gives 0 because the loop ends at -1.
        /// </summary>
        int GetLengthInDimension (Layer layer, bool horizontal) {
            var entities = grid.GetEntitiesForLayer (layer);
            // The first array dimension is treated as horizontal and the second as vertical.
            var maxLength = entities.GetLength (horizontal ? 0 : 1) - 1;

            for (; maxLength >= 0; maxLength--) {
                if (horizontal) {
                    for (var j = 0; j < entities.GetLength (1); j++) {
                        if (entities [maxLength, j] != null) {
                            return maxLength + 1;
                        }
                    }
                } else {
                    for (var i = 0; i < entities.GetLength (0); i++) {
                        if (entities [i, maxLength] != null) {
                            return maxLength + 1;
                        }
                    }
                }
            }
            return maxLength + 1;
        }
    }
}
