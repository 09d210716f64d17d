/*
 * Loads the level list as JSON, either from a Resources text asset named in the configuration or
 * from a file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PuzzleCore;
using UnityEngine;

namespace PuzzleCore {
    /// <summary>
    /// Wrapper object, because JsonUtility needs an object at the root and can't read a bare array.
    /// </summary>
    [Serializable]
    public class LevelList {
        public List<Level> levels;
    }

    public static class LevelListHelper {
        /// <summary>
        /// If the resource is missing, Load returns null and reading text from it throws.
        /// </summary>
        public static List<Level> Open() {
            var config = Injector.Get<Configuration>();
            var text = Resources.Load<TextAsset>(config.core.LevelPathInsideResources).text;
            return Deserialize(text);
        }

        public static List<Level> OpenFromFile(string path) {
            var text = File.ReadAllText(path);
            return Deserialize(text);
        }

        public static List<Level> Deserialize(string json) {
            return JsonUtility.FromJson<LevelList>(json).levels;
        }
    }
}
