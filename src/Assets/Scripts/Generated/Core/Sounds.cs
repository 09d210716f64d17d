/*
 * Holds the audio clips the puzzle core plays, each a Sound built from a resource path and a
 * ".wav" extension when a Sounds instance is created. Numbered clip families are kept as arrays
 * filled by CreateSounds. The Play helpers map a game count, such as connection length, tap value
 * or cascade depth, to one array element, either clamping to the last entry or wrapping around. A
 * static list, allSounds, collects the Sound objects passed to AddSound and is shared by all
 * instances.
 */
namespace PuzzleCore
{
  using PuzzleCore;
  using System;
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.UI;
  using Alsanor.Signals;

  public class Sounds : Model
  {
    public Sound doubleObjectiveRemoverGemActivation = new Sound("Audio/activateDoubleObjectiveRemoverGemPreGameBooster", ".wav");
    public Sound lineAndBombPreGameBoosterActivation = new Sound("Audio/activateLineAndBombPreGameBooster", ".wav");
    public Sound lineAndBombPreGameBoosterPlacement = new Sound("Audio/placementLineAndBombPreGameBooster", ".wav");
    public Sound rainbowPreGameBoosterActivation = new Sound("Audio/activateRainbowPreGameBooster", ".wav");
    public Sound rainbowPreGameBoosterPlacement = new Sound("Audio/placementRainbowPreGameBooster", ".wav");
    /// <summary>
    /// Holds connect_1 through connect_15, so the array has 15 entries and index 0 holds connect_1.
    /// </summary>
    public Sound[] connect = CreateSounds("Audio/Linker/connect_{0}", 15, 1);
    public Sound[] splash = CreateSounds("Audio/Linker/removing_creatures_{0}", 9, 1);
    /// <summary>
    /// Eight clips, from "explosion (1)" at index 0 to "explosion (8)" at index 7.
    /// </summary>
    public Sound[] tap = CreateSounds("Audio/Tapper/explosion ({0})", 8, 1);
    public Sound climbingGemSpawning = new Sound("Audio/climbingGemSpawning", ".wav");
    public Sound climbingGemMoving = new Sound("Audio/climbingGemMoving", ".wav");
    public Sound climbingGemLeaving = new Sound("Audio/climbingGemLeaving", ".wav");
    public Sound objectiveRemover = new Sound("Audio/objectiveRemover", ".wav");
    public Sound swappableObjectiveRemover = new Sound("Audio/swappableObjectiveRemover", ".wav");
    public Sound colorRemover = new Sound("Audio/colorRemover", ".wav");
    public Sound colorReplacer = new Sound("Audio/colorReplacer", ".wav");
    public Sound invalidMatch = new Sound("Audio/invalidMatch", ".wav");
    public Sound powerUpCharged = new Sound("Audio/powerUpCharged", ".wav");
    public Sound[] matches = new Sound[] {
      new Sound("Audio/match1", ".wav"),
      new Sound("Audio/match2", ".wav"),
      new Sound("Audio/match3", ".wav"),
      new Sound("Audio/match4", ".wav"),
      new Sound("Audio/match5", ".wav")
    };
    public Sound swap = new Sound("Audio/swap", ".wav");
    public Sound explosion = new Sound("Audio/bomb", ".wav");
    public Sound win = new Sound("Audio/win", ".wav");
    public Sound outOfMoves = new Sound("Audio/outOfMoves", ".wav");

    /// <summary>
    /// Static, so one list is shared by every Sounds instance; AddSound appends without checking
    /// for duplicates.
    /// </summary>
    public static List<Sound> allSounds = new List<Sound>();

    public Sounds()
    {
    }

    public void PlayConnectSound(int count)
    {
      // Clamps instead of wrapping: a count of 3 plays connect[3], which is connect_4, and any
      // count of 14 or more plays connect_15. The count must not be negative, or the index falls
      // below zero.
      connect[Math.Min(count, connect.Length - 1)].Play();
    }

    public void PlayTapSound(int value)
    {
      // Wraps with modulo: a value of 10 over 8 entries plays tap[2], which is explosion (3). A
      // negative value gives a negative remainder in C# and would index out of range.
      tap[value % tap.Length].Play();
    }

    public static void AddSound(Sound sound)
    {
      allSounds.Add(sound);
    }

    public void PlayMatchSound(int cascade)
    {
      // A cascade of 7 over 5 entries plays matches[2], which is match3; a cascade of 0 plays
      // match1.
      matches[cascade % matches.Length].Play();
    }

    public static Sound[] CreateSounds(string format, int max, int min = 1)
    {
      // The length is max - min + 1, and entry i - min holds the clip numbered i; for example, max
      // 9 and min 1 give nine clips. If max is below min - 1, the length is negative and array
      // creation throws.
      Sound[] sounds = new Sound[max - min + 1];
      for (int i = min; i <= max; i++) {
        sounds[i - min] = new Sound(string.Format(format, i), ".wav");
      }
      return sounds;
    }
  }

  
}
