using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using PuzzleCore;
using Switchcraft.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Switchcraft.Tests
{
    /// <summary>Each test starts the player afresh: no objects, one empty scene, an empty save folder and clipboard; the
    /// player log is kept for the test to read. The player taps, and starts from a progress saved where the game reads
    /// it back (its local store, and the PlayerPrefs backup), as the game saves it.</summary>
    public abstract class Player : IDisposable
    {
        protected readonly List<string> log = new List<string>();
        /// <summary>
        /// A folder per test instance keeps saves apart, and Dispose deletes it.
        /// </summary>
        readonly string saveFolder = Path.Combine(Path.GetTempPath(), "switchcraft-tests", Guid.NewGuid().ToString("N"));

        protected Player()
        {
            // This is set before Restart so the game's local store is read from and written to the
            // test folder.
            Application.persistentDataPath = saveFolder;
            Debug.logWriter = null;
            GUIUtility.systemCopyBuffer = "";
            Restart();
            Application.logMessageReceived += OnLog;
        }

        /// <summary>
        /// Stored as "Type: message", the form tests match on, such as "Warning: ..." and the
        /// "Exception" prefix in Tap.
        /// </summary>
        void OnLog(string condition, string stackTrace, LogType type) => log.Add(type + ": " + condition);

        /// <summary>Runs frames of 1/60 s for the given game time.</summary>
        protected static void Run(float seconds) => PlayerLoop.Run(seconds);

        /// <summary>
        /// Filled on the first Restart only, so it holds the values from when the program first
        /// started. Being static, it is kept across test instances.
        /// </summary>
        static List<(FieldInfo field, object initial, bool empty)> statics;

        /// <summary>The program stops and starts again: objects and memory are gone, the save folder stays. The
        /// game's static fields get back what they held when the program first started (see Fresh); the scene roots'
        /// registry is emptied as the game's own restart empties it.</summary>
        protected static void Restart()
        {
            PlayerLoop.Reset();
            alsanor.spiritbubbles.foundation.SceneRoot.ClearRegistry();
            // Open generic types are skipped because their static fields cannot be read.
            // DeclaredOnly visits each field once, and constants are left out because they cannot
            // be set.
            statics ??= typeof(PuzzleCore.Engine).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral).Select(f => f.GetValue(null) is var v ? (f, v, Empty(v)) : default).ToList();
            // Readonly fields are not assigned. Only those that were empty collections at the
            // start are emptied through their parameterless Clear; other readonly values keep
            // their state.
            foreach (var (field, initial, empty) in statics)
                if (!field.IsInitOnly) field.SetValue(null, Fresh(initial, empty));
                else if (empty) initial.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(initial, null);
        }

        /// <summary>A value as it was at the program's start: the same value, or a new object of the game's class
        /// or a new empty collection where it was one (a registry or cache; a readonly one is emptied).</summary>
        static object Fresh(object initial, bool empty)
        {
            // Null, strings and value types are handed back as they were.
            if (initial == null || initial is string || initial.GetType().IsValueType) return initial;
            // Only objects of the game's own classes and collections that were empty are renewed.
            // Other objects are shared as they are.
            bool renew = initial.GetType().Assembly == typeof(PuzzleCore.Engine).Assembly || empty;
            // Renewing needs a parameterless constructor, which may be non-public. Without one,
            // the initial object is kept.
            return renew && initial.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(initial.GetType(), true) : initial;
        }

        /// <summary>
        /// A non-generic ICollection is checked by Count, anything else by a Count property equal
        /// to 0. Null counts as not empty.
        /// </summary>
        static bool Empty(object value) => value is ICollection c ? c.Count == 0 : value?.GetType().GetProperty("Count")?.GetValue(value) is 0;

        public void Dispose()
        {
            // Unsubscribing keeps later tests' messages out of this instance's log.
            Application.logMessageReceived -= OnLog;
            PlayerLoop.Reset();
            if (Directory.Exists(saveFolder)) Directory.Delete(saveFolder, true);
        }

        const string ProgressKey = "user_progress", BackupKey = "PPBACKUP_" + ProgressKey;

        /// <summary>Alice past the intro (the journal unlocked), at the level: the stars of the levels before it, those
        /// not spent on the quests done (all by default); in the chapter, its announcement seen; the boosters of that
        /// level unlocked (none in stock); changed as given.</summary>
        protected static UserProgress Alice(int level = 1, int? stars = null, int chapter = 1, int coins = 3500,
            string[] questsDone = null, Action<UserProgress> change = null)
        {
            var progress = new UserProgress { name = "Alice", coins = coins };
            var story = progress.storyProgress;
            progress.featuresUnlocked.Add(UnlockableFeatures.JOURNAL);
            // By default one star per level before this one. Spent stars make up the rest: level 3
            // with 1 star has 1 spent.
            story.currency = stars ?? level - 1;
            story.currencySpent = level - 1 - story.currency;
            story.currentChapter = chapter;
            story.GetChapterProgress(chapter).sawAnnouncement = true;
            // The intro is always marked done, whatever quests are given.
            foreach (var quest in (questsDone ?? Array.Empty<string>()).Prepend("01_00_Intro")) story.GetQuestProgress(quest).isCompleted = true;
            // Each booster unlocks from the level given: at level 2 the first two are unlocked.
            // Index is the position in the list, 0 to 3.
            foreach (var (type, at) in new[] { ("TileDestroy", 2), ("LineAndBombPreGame", 2), ("RainbowPreGame", 3), ("DoubleObjectiveRemoverGemPreGame", 3) })
                progress.boosters.Add(new Booster { type = type, index = progress.boosters.Count, unlocked = level >= at });
            // The change runs last, so it overrides every default above.
            change?.Invoke(progress);
            return progress;
        }

        /// <summary>A change to a progress: the lives left, the next one due in so many minutes (due already if past).</summary>
        protected static Action<UserProgress> Lives(int amount, double nextInMinutes) =>
            p => { p.lives.amount = amount; p.lives.nextIncrementTimeTicks = DateTime.UtcNow.AddMinutes(nextInMinutes).Ticks; };

        /// <summary>Saves the progress where the game reads it back: its local store (unless only the backup is
        /// asked for) and its PlayerPrefs backup.</summary>
        protected static void Save(UserProgress progress, bool backupOnly = false)
        {
            // The backup below is written in any case, so backupOnly leaves the local store
            // missing.
            if (!backupOnly) new SbsLocalStorage(false).Save(ProgressKey, progress.ToFormatVersionedData());
            PlayerPrefs.SetString(BackupKey, FormatVersionedData.Serialize(progress.ToFormatVersionedData()));
            PlayerPrefs.Save();
        }

        /// <summary>The progress as the game last saved it, in its local store (or its PlayerPrefs backup).</summary>
        protected static UserProgress Saved(bool backup = false) => UserProgress.FromFormatVersionedData(backup
            ? FormatVersionedData.Deserialize(PlayerPrefs.GetString(BackupKey)) : new SbsLocalStorage(false).Load(ProgressKey));

        /// <summary>Saves the progress and starts the game from the launcher.</summary>
        protected static void Launch(UserProgress progress)
        {
            Save(progress);
            Program.Start(SceneTable.Launcher);
        }

        /// <summary>Taps the named objects one after the other, each once it is on the screen and takes taps (within
        /// ten seconds), letting the game settle after each; a tap that never lands fails with the screen and the game's
        /// exceptions.</summary>
        protected void Tap(params string[] names)
        {
            foreach (var name in names)
            {
                string result;
                // Click returns "" once the tap lands, otherwise the reason it failed. 100 tries
                // 0.1 s apart give ten seconds.
                for (int i = 0; (result = Program.Click(name)) != "" && i < 100; i++) Run(0.1f);
                Assert.True(result == "", result + "\n" + Program.Show() + string.Join("\n", log.Where(l => l.StartsWith("Exception"))));
                // Half a second lets the game react before the next name is tapped.
                Run(0.5f);
            }
        }
    }
}
