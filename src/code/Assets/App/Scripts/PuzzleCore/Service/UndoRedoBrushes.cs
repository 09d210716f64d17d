/*
 * Keeps the level editor's painting history as whole-level JSON snapshots. levelStateJson holds
 * the current snapshot. Each finished paint stroke pushes a ReplaceStringCommand carrying the new
 * snapshot, and undo or redo swaps levelStateJson and reloads the level from it. A fresh level
 * initialization in edit mode takes a new baseline and clears the history.
 */
using System.Collections.Generic;
using UnityEngine;
using Alsanor.Coroutines;

namespace PuzzleCore {
  [RequiresFeatures(typeof(LevelEditor))]
  public class UndoRedoBrushes : Feature, IUpdatable {
    [Inject] LevelEditor levelEditor;
    [Inject] LevelEditorLevels levels;
    [Inject] LevelEditorActions levelEditorActions;
    [Inject] InitLevel initLevel;

    string levelStateJson;
    /// <summary>
    /// Set while a snapshot is being reloaded, so that a level-initialized callback raised by the
    /// reload does not take a new baseline and wipe the history.
    /// </summary>
    bool isInitializedFromUndoRedoStack;
    UndoRedoStack<string> undoRedoStack = new UndoRedoStack<string>();
    readonly bool isResettingHistoryOnEditModeChanges = true;

    float timeHeldUndoRedo;
    /// <summary>
    /// Seconds Z must be held before a repeat undo or redo fires.
    /// </summary>
    float timeToHoldForUndoRedo = 0.6f;

    public UndoRedoBrushes() {
      // Outside the editor scene the component leaves the update loop, so keyboard shortcuts stop
      // and the buttons are never hooked up.
      if (!levelEditor.runningInEditorScene) {
        UpdateManager.RemoveUpdatable(this);
      } else {
        levelEditorActions.undoButton.onClick.AddListener(Undo);
        levelEditorActions.redoButton.onClick.AddListener(Redo);
      }
    }

    void Undo() {
      if (levelEditor.inEditMode) {
        levelStateJson = undoRedoStack.Undo(levelStateJson);
        LoadLevel(levelStateJson);
      }
    }

    void Redo() {
      if (levelEditor.inEditMode) {
        levelStateJson = undoRedoStack.Redo(levelStateJson);
        LoadLevel(levelStateJson);
      }
    }

    void LoadLevel(string levelJson) {
      isInitializedFromUndoRedoStack = true;
      var level = JsonUtility.FromJson<Level>(levelJson);
      levels.CurrentLevel = level;
      levelEditor.InitCurrentLevel().Start();
      UpdateUndoRedoButtons();
      isInitializedFromUndoRedoStack = false;
    }

    void UpdateUndoRedoButtons() {
      levelEditorActions.undoRedoPanel.gameObject.SetActive(true);
      // Each button is enabled only when its stack has something to pop.
      levelEditorActions.undoButton.interactable = undoRedoStack.UndoCount > 0;
      levelEditorActions.redoButton.interactable = undoRedoStack.RedoCount > 0;
    }

    public void OnLevelEditorLevelInitialized() {
      if (!isInitializedFromUndoRedoStack && levelEditor.inEditMode) {
        levels.SerializeCurrentLevel(false);
        levelStateJson = levels.currentLevelId.json;
        // The field is always true, so every non-undo initialization also discards the old
        // history.
        if (isResettingHistoryOnEditModeChanges) {
          undoRedoStack.Reset();
        }
        UpdateUndoRedoButtons();
      }
    }

    [Priority(1000)]
    public void OnLevelEditorPaintEnded() {
      if (levelEditor.inEditMode) {
        levels.SerializeCurrentLevel(false);
        var newLevelJson = levels.currentLevelId.json;
        // The previous snapshot becomes the undo target, and any redo entries are dropped.
        levelStateJson = undoRedoStack.Do(new ReplaceStringCommand(newLevelJson), levelStateJson);
        UpdateUndoRedoButtons();
      }
    }

    public void Update() {
      HandleKeyboardShortcuts();
    }

    void HandleKeyboardShortcuts() {
      if (!InputMode.TextEditMode) {
        // Releasing Z fires once. Holding it repeats: about 1.3 s held fires at 0.6 s and 1.2 s,
        // then once more on release. Nothing fires while text is being edited.
        if (Input.GetKeyUp(KeyCode.Z)) {
          DoUndoOrRedo();
        }
        if (Input.GetKey(KeyCode.Z)) {
          timeHeldUndoRedo += Engine.deltaTime;
          if (timeHeldUndoRedo >= timeToHoldForUndoRedo) {
            timeHeldUndoRedo = 0;
            DoUndoOrRedo();
          }
        } else {
          timeHeldUndoRedo = 0;
        }
      }
    }

    void DoUndoOrRedo() {
      // Holding left Shift turns the shortcut into redo.
      if (Input.GetKey(KeyCode.LeftShift)) {
        Redo();
      } else {
        Undo();
      }
    }

  }

  /// <summary>
  /// Command history with two stacks; a command moves between them on each undo and redo.
  /// </summary>
  public class UndoRedoStack<T> {
    Stack<ICommand<T>> undo;
    Stack<ICommand<T>> redo;

    public UndoRedoStack () {
      Reset();
    }

    public int UndoCount { get { return undo.Count; } }
    public int RedoCount { get { return redo.Count; } }

    public void Reset() {
      undo = new Stack<ICommand<T>> ();
      redo = new Stack<ICommand<T>> ();
    }

    public T Do(ICommand<T> cmd, T input) {
      var result = cmd.Do (input);
      undo.Push (cmd);
      // A new action starts a new branch, so redo entries no longer apply.
      redo.Clear ();
      return result;
    }

    public T Undo(T input) {
      if (undo.Count > 0) {
        var undoCmd = undo.Pop ();
        var result = undoCmd.Undo (input);
        redo.Push (undoCmd);
        return result;
      }
      // An empty stack returns the input unchanged, so a caller can always assign the result.
      return input;
    }

    public T Redo(T input) {
      if (redo.Count > 0) {
        var redoCmd = redo.Pop ();
        var result = redoCmd.Do (input);
        undo.Push (redoCmd);
        return result;
      }
      return input;
    }
  }

  /// <summary>
  /// Do remembers its input and returns the replacement; Undo ignores its input and returns what Do
  /// saw. Example: state A, paint to B, Do(A) returns B; Undo returns A; redo calls Do(A) again and
  /// returns B.
  /// </summary>
  public class ReplaceStringCommand : ICommand<string> {
    string replacement;
    string oldValue;

    public ReplaceStringCommand(string replacement) {
      this.replacement = replacement;
    }

    public string Do(string input) {
      oldValue = input;
      return replacement;
    }

    public string Undo(string input) {
      return oldValue;
    }
  }
}
