using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Switchcraft.Tests
{
    /// <summary>Each test starts the player afresh: no objects, one empty scene, an empty save folder; the
    /// player log is kept for the test to read.</summary>
    public abstract class Player : IDisposable
    {
        protected readonly List<string> log = new List<string>();
        readonly string saveFolder = Path.Combine(Path.GetTempPath(), "switchcraft-tests", Guid.NewGuid().ToString("N"));

        protected Player()
        {
            Application.persistentDataPath = saveFolder;
            Debug.logWriter = null;
            Restart();
            Application.logMessageReceived += OnLog;
        }

        void OnLog(string condition, string stackTrace, LogType type) => log.Add(type + ": " + condition);

        /// <summary>Runs frames of 1/60 s for the given game time.</summary>
        protected static void Run(float seconds) => PlayerLoop.Run(seconds);

        /// <summary>The program stops and starts again: objects and memory are gone (the engine, the puzzle core's and
        /// the scene roots' registries, the singletons its classes make on first use), the save folder stays.</summary>
        protected static void Restart()
        {
            PlayerLoop.Reset();
            PuzzleCore.Context.ClearAll();
            alsanor.spiritbubbles.foundation.SceneRoot.ClearRegistry();
            foreach (var type in typeof(PuzzleCore.Engine).Assembly.GetTypes())
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                    if (field.Name.TrimStart('_').Equals("instance", StringComparison.OrdinalIgnoreCase) && !field.IsInitOnly && !field.IsLiteral)
                        field.SetValue(null, null);
            typeof(PuzzleCore.Log).GetField("events", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            PlayerLoop.Reset();
            if (Directory.Exists(saveFolder)) Directory.Delete(saveFolder, true);
        }
    }
}
