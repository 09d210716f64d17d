/*
 * Keeps a per-level grid of cells where pre-game boosters may not spawn, and lets the level editor
 * paint, clear, save and configure those cells. When a level initializes, its row strings are
 * parsed into a bool grid that OnIsValidSpawnPositionForBooster reads. In editor edit mode each
 * blocked cell also becomes a marker entity. The editor brushes add and remove these markers, and
 * serialization turns them back into row strings. A config view adds per-booster toggles that edit
 * the level's disabled list and the user's booster selection.
 */
namespace PuzzleCore
{
  using PuzzleCore;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using Alsanor.Signals;

  public class PreGameBoostersLevelSetup : Feature
  {
    [Inject]
    Round round;

    [Inject]
    LevelEditor levelEditor;

    [Inject]
    Grid grid;

    [Inject]
    Pool pool;

    [Inject]
    LevelEditorLevels levelEditorLevels;

    [Inject]
    InitLevel initLevel;

    [Inject]
    ViewFactory viewFactory;

    [Inject]
    Events events;

    [Inject]
    User user;

    /// <summary>
    /// Indexed [x, y] in grid coordinates. It stays null when the current level has no
    /// invalid-position configuration.
    /// </summary>
    bool[,] invalidBoosterPositions;
    /// <summary>
    /// Cell text that marks a blocked position, both when rows are parsed and as the temporary
    /// definition used during serialization.
    /// </summary>
    const string InvalidPosition = "X";
    AssetProxy<Sprite> brushSprite;
    DelegatePaintBrush paintBrush;
    DelegatePaintBrush clearBrush;

    /// <summary>
    /// The brush sprite is only queued for loading inside the editor scene; elsewhere brushSprite
    /// stays null.
    /// </summary>
    public PreGameBoostersLevelSetup ()
    {
      if (levelEditor.runningInEditorScene) {
        brushSprite = AssetLoader.LoadLater<Sprite> ("Boosts/booster_invalidpos_brush", ".png");
      }
    }

    /// <summary>
    /// With no grid loaded, every position counts as valid. When a grid exists, position must lie
    /// inside it, because the index is not range-checked.
    /// </summary>
    [Default(true)]
    public bool OnIsValidSpawnPositionForBooster (IntVector2 position)
    {
      return invalidBoosterPositions == null || !invalidBoosterPositions [position.x, position.y];
    }

    public void OnLevelInitialized ()
    {
      // Reset so that a level without configuration does not inherit the previous level's blocked
      // cells.
      invalidBoosterPositions = null;

      PreGameBoostersLevelConfiguration conf = round.currentLevel.preGameBoosters;
      if (conf != null && conf.invalidPositions != null) {
        invalidBoosterPositions = new bool[grid.size.x, grid.size.y];
        // Rows beyond the grid height are ignored, and cells in missing rows stay false, meaning
        // allowed.
        for (int rowIndex = 0; rowIndex < grid.size.y && rowIndex < conf.invalidPositions.Length; rowIndex++) {
          string row = conf.invalidPositions [rowIndex];
          // Cells are separated by '|' and rows are flipped vertically. For example, with grid
          // height 5, row string 0 "X| |X" marks (0,4) and (2,4).
          string[] chars = row.Split ('|');
          for (int x = 0; x < chars.Length; x++) {
            string c = chars [x].Trim ();
            invalidBoosterPositions [x, grid.size.y - rowIndex - 1] = c == InvalidPosition;
          }
        }

        // Markers are created only while editing in the editor scene, so the designer can see the
        // stored cells.
        if (levelEditor.runningInEditorScene && levelEditor.inEditMode) {
          for (int x = 0; x < grid.size.x; x++) {
            for (int y = 0; y < grid.size.y; y++) {
              if (invalidBoosterPositions [x, y]) {
                CreateEntity (new IntVector2 (x, y));
              }
            }
          }
        }
      }
    }

    public void OnLevelEditorInitBrushes (List<BrushGroup> brushGroups)
    {
      // Falls back to a synchronous load if the deferred asset has not arrived yet.
      Sprite brushSprite = this.brushSprite.asset ?? AssetLoader.Load<Sprite> (this.brushSprite);
      var paintBrush = new DelegatePaintBrush ("PreGameBooster Brush", brushSprite,
          Layer.Flying, Paint);
      var clearBrush = new DelegatePaintBrush ("PreGameBooster Clear", brushSprite,
          Layer.Flying, Clear) {
        isClearBrush = true
      };
      brushGroups.Add (new BrushGroup ("PreGameBooster BrushGroup", brushSprite,
              new List<ABrush> () {
          paintBrush,
          clearBrush
        }));
    }

    /// <summary>
    /// Returns false for cells outside the grid, so the brush reports no change there.
    /// </summary>
    bool Paint (IntVector2 pos)
    {
      if (!grid.IsValidPosition (pos)) {
        return false;
      }

      // Clearing first means repeated painting leaves at most one marker per cell.
      Clear (pos);
      CreateEntity (pos);
      return true;
    }

    void CreateEntity (IntVector2 pos)
    {
      Entity entity = pool.CreateEntity (true);
      entity.definition = EntityType.Definitions.PreGameBoosterInvalidPosition;
      entity.type = EntityType.PreGameBoosterInvalidPosition;
      entity.layer = Layer.Flying;
      entity.position = entity.move.target = pos;
      viewFactory.Create (entity);
    }

    bool Clear (IntVector2 pos)
    {
      // Only marker entities are destroyed; other entities in the same cell are untouched. The
      // method returns true even when nothing was removed.
      var items = pool.entities.FindAll (e => e.gridPosition == pos);
      foreach (Entity item in items) {
        if (item != null && item.type == EntityType.PreGameBoosterInvalidPosition) {
          pool.DestroyEntity (item);
          item.DestroyViewIfExisting ();
        }
      }

      return true;
    }

    /// <summary>
    /// Writes nothing when no markers exist, so the level's previous invalidPositions stay as they
    /// were.
    /// </summary>
    public virtual void OnLevelEditorSerializeLevel (Level level)
    {
      var invalidPosEntities = pool.entities.FindAll (e => e.definition == EntityType.Definitions.PreGameBoosterInvalidPosition);
      if (invalidPosEntities.Count > 0) {
        Entity[,] data = new Entity[grid.size.x, grid.size.y];
        foreach (Entity e in invalidPosEntities) {
          data [e.gridPosition.x, e.gridPosition.y] = e;
          // The definition is temporarily set to "X" so SerializeLayer writes that text for the
          // cell. The loop at 154 restores it afterwards.
          e.definition = InvalidPosition;
        }

        if (round.currentLevel.preGameBoosters == null) {
          round.currentLevel.preGameBoosters = new PreGameBoostersLevelConfiguration ();
        }

        round.currentLevel.preGameBoosters.invalidPositions = levelEditorLevels.SerializeLayer (
                data, grid.size.x, grid.size.y, null);

        foreach (Entity e in invalidPosEntities) {
          e.definition = EntityType.Definitions.PreGameBoosterInvalidPosition;
        }
      }
    }

    public void OnLevelEditorInitAdditionalConfigViews (LevelEditorAdditionalConfigView configView)
    {
      List<string> preGameBoosterTypes = new List<string> ();
      // Other features fill this list with booster type names; if it stays empty, no section is
      // built.
      events.FetchPreGameBoosterTypes (preGameBoosterTypes);
      if (preGameBoosterTypes.Count > 0) {
        UnityEngine.UI.VerticalLayoutGroup group = configView.CreateVerticalGroup (null, "PreGame Booster");
        UnityEngine.UI.VerticalLayoutGroup toggleEnabledGroup = configView.CreateVerticalGroup (group.gameObject, "Enabled for Level");
        UnityEngine.UI.VerticalLayoutGroup toggleUseGroup = configView.CreateVerticalGroup (group.gameObject, "Use now");

        foreach (string boosterType in preGameBoosterTypes) {
          Booster booster = user.state.boosters.Find (b => b.type == boosterType);
          // A booster missing from the user's state is added unlocked with amount 1, so the
          // toggles have state to edit.
          if (booster == null) {
            user.state.boosters.Add (booster = new Booster {
              type = boosterType,
              unlocked = true,
              amount = 1
            });
          }

          var useToggle = configView.CreateToggle (toggleUseGroup.gameObject, boosterType);
          var enableToggle = configView.CreateToggle (toggleEnabledGroup.gameObject, boosterType);
          useToggle.isOn = booster.selected;
          useToggle.onValueChanged.AddListener (value => {
            booster.selected = value;

            // Selecting a booster raises its amount to at least 1; for example, an amount of 0
            // becomes 1.
            if (booster.selected) {
              booster.amount = Mathf.Max (1, booster.amount);
            }
          });
          enableToggle.isOn = IsEnabled (boosterType);
          useToggle.interactable = enableToggle.isOn;
          enableToggle.onValueChanged.AddListener (value => {
            SetEnabled (boosterType, value);
            useToggle.interactable = value;
            // Disabling also unticks Use, and that toggle's listener then clears booster.selected.
            if (!value) {
              useToggle.isOn = false;
            }
          });
        }
      }
    }

    public bool IsEnabled (string boosterType)
    {
      PreGameBoostersLevelConfiguration conf = round.currentLevel.preGameBoosters;
      // A level without configuration treats every booster as enabled.
      return conf == null || !conf.disabled.Contains (boosterType);
    }

    public void SetEnabled (string boosterType, bool enabled)
    {
      PreGameBoostersLevelConfiguration conf = round.currentLevel.preGameBoosters ??
                                               (round.currentLevel.preGameBoosters = new
                                                PreGameBoostersLevelConfiguration
                                                ());
      if (!enabled) {
        // Union and Except treat disabled as a set, so enabling or disabling twice leaves no
        // duplicates or leftovers.
        conf.disabled = conf.disabled.Union (boosterType.ToEnumerable ()).ToArray ();
      } else {
        conf.disabled = conf.disabled.Except (boosterType.ToEnumerable ()).ToArray ();
      }
    }
  }
}
