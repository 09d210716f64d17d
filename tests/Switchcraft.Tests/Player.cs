using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        static List<(FieldInfo field, object initial, bool empty)> statics;

        /// <summary>The program stops and starts again: objects and memory are gone, the save folder stays. The
        /// game's static fields get back what they held when the program first started (see Fresh); the scene roots'
        /// registry is emptied as the game's own restart empties it.</summary>
        protected static void Restart()
        {
            PlayerLoop.Reset();
            alsanor.spiritbubbles.foundation.SceneRoot.ClearRegistry();
            statics ??= typeof(PuzzleCore.Engine).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral).Select(f => f.GetValue(null) is var v ? (f, v, Empty(v)) : default).ToList();
            foreach (var (field, initial, empty) in statics)
                if (!field.IsInitOnly) field.SetValue(null, Fresh(initial, empty));
                else if (empty) initial.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(initial, null);
        }

        /// <summary>A value as it was at the program's start: the same value, or a new object of the game's class
        /// or a new empty collection where it was one (a registry or cache; a readonly one is emptied).</summary>
        static object Fresh(object initial, bool empty)
        {
            if (initial == null || initial is string || initial.GetType().IsValueType) return initial;
            bool renew = initial.GetType().Assembly == typeof(PuzzleCore.Engine).Assembly || empty;
            return renew && initial.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(initial.GetType(), true) : initial;
        }

        static bool Empty(object value) => value is ICollection c ? c.Count == 0 : value?.GetType().GetProperty("Count")?.GetValue(value) is 0;

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            PlayerLoop.Reset();
            if (Directory.Exists(saveFolder)) Directory.Delete(saveFolder, true);
        }
    }
}
