namespace PuzzleCore {
  /// <summary>An undoable change of a value: Do gives the new value, Undo the one before.</summary>
  public interface ICommand<T> {
    T Do(T input);
    T Undo(T input);
  }
}
