/*
 * Brings stored level data up to format version 2 in two stages: the raw JSON is upgraded while
 * still text, then the parsed Level object is upgraded. Each step is raised through events, and
 * the handlers below run the step registered under the version being left, if any. Only the object
 * step from version 1 is registered here.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace PuzzleCore {
  public class LevelMigrations : Feature {

    /// <summary>
    /// Only formatVersion is read here, and RunMigration advances it as JSON steps run.
    /// </summary>
    [Serializable]
    internal class LevelCheck {
      public int formatVersion;
      public string id;
      public int moves;
      public int width;
      public int height;
      public string[] fields;
      public string[] items;
      public string[] covers;
    }

    static Events events { get { return Injector.Get<Events>(); }}
    static InitLevel initLevel { get { return Injector.Get<InitLevel>(); }}
    static Round round { get { return Injector.Get<Round>(); }}
    static LevelEditor levelEditor { get { return Injector.Get<LevelEditor>(); }}
    static LevelEditorLevels levelEditorLevels { get { return Injector.Get<LevelEditorLevels>(); }}

    static readonly Dictionary<int, Action<JObject>> levelListJsonMigrations = new Dictionary<int, Action<JObject>>();
    /// <summary>
    /// Keyed by the version a step migrates from; a missing key means that step is skipped.
    /// </summary>
    static readonly Dictionary<int, Action<JObject, int>> levelJsonMigrations = new Dictionary<int, Action<JObject, int>>();

    static readonly Dictionary<int, Action<LevelList>> levelListObjectMigrations = new Dictionary<int, Action<LevelList>>();
    static readonly Dictionary<int, Action<Level>> levelObjectMigrations = new Dictionary<int, Action<Level>> {
      {
        1,
        MigrateLevelToVersion2
      }
    };

    /// <summary>
    /// Returns true only if an object step ran, because the flag is reset after the JSON is written
    /// back; json can change through ref even when this returns false.
    /// </summary>
    static bool RunMigration(LevelCheck levelCheck, ref string json, out Level level) {
      bool runMigration = false;
      if (levelCheck.formatVersion < 2) {
        var jsonObject = JObject.Parse(json);
        while (levelCheck.formatVersion < 2) {
          runMigration = true;
          events.MigrateLevelJson(jsonObject, levelCheck.formatVersion);
          Debug.LogFormat("Json Migration ran for migration from {0} to {1}", levelCheck.formatVersion, levelCheck.formatVersion + 1);
          levelCheck.formatVersion++;
        }
        if (runMigration) {
          runMigration = false;
          // Update json
          json = jsonObject.ToString();
        }
      }

      // Parsed after the write-back so the object sees migrated JSON; the JSON loop advanced only
      // levelCheck, so unless a JSON step rewrote it, level keeps its stored formatVersion, e.g. 1
      // runs the object step for 1.
      level = JsonUtility.FromJson<Level> (json);
      while (level.formatVersion < 2) {
        runMigration = true;
        events.MigrateLevelObject(level, level.formatVersion);
        Debug.LogFormat("Object Migration ran for migration from {0} to {1}", level.formatVersion, level.formatVersion + 1);
        level.formatVersion++;
      }
      return runMigration;
    }

    public void OnMigrateLevelJson(JObject level, int fromVersion) {
      if (levelJsonMigrations.ContainsKey(fromVersion)) {
        levelJsonMigrations[fromVersion](level, fromVersion);
      }
    }

    public void OnMigrateLevelObject(Level level, int fromVersion) {
      if (levelObjectMigrations.ContainsKey(fromVersion)) {
        levelObjectMigrations[fromVersion] (level);
      }
    }

    static void MigrateLevelToVersion2(Level level) {
      // Create entities and trickling areas
      initLevel.CreateEntitiesAndTricklingAreas(level);
      // Add moves
      round.SetupRound(level.moves);
      // Fire level initialized event
      events.LevelInitialized();
      // Calculate auto amounts if needed
      foreach (var objective in level.objectives) {
        // A target of -1 marks an objective whose amount is computed by the editor.
        if (objective.targetAmount == -1) {
          objective.autoAmount = true;
          levelEditor.UpdateObjectiveTargetAmount(objective);
        }
      }
    }

  }
}
