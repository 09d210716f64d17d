/*
 * Serializable reshuffle settings; the colour list is null unless assigned, and the animation flag
 * defaults to true.
 */
namespace PuzzleCore
{
  using PuzzleCore;
  using System;
  using System.Collections.Generic;

  [Serializable]
  public class ReshuffleConfig
  {
    public List<EntityColor> noReshuffleForColors;
    public bool includeViewInAnimation = true;
  }
}
