/*
 * Serializable per-level pre-game booster settings: two string arrays that start empty rather than
 * null.
 */
namespace PuzzleCore
{
  using PuzzleCore;
  using System;
  using Alsanor.Coroutines;
  using Alsanor.Signals;

  [Serializable]
  public class PreGameBoostersLevelConfiguration
  {
    public string[] invalidPositions = Array<string>.Empty;
    public string[] disabled = Array<string>.Empty;
  }
}
