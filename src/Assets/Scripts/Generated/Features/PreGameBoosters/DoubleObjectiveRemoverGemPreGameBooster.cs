/*
 * Adds a pre-game booster that, once activated, makes the game spawn extra swappable objective
 * removers for the rest of the level. Activation plays a sound, spends and saves the booster,
 * shows an effect at the board centre when views exist, and waits the spawn duration. The isActive
 * flag set there is what OnGetExtraSwappableObjectiveRemoversToSpawn reads, and OnLevelEnded
 * clears it.
 */
namespace PuzzleCore
{
  using PuzzleCore;
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;
  using Alsanor.Signals;

  public class DoubleObjectiveRemoverGemPreGameBooster : Feature
  {
    [Inject]
    Configuration configuration;
    [Inject]
    User user;
    [Inject]
    Sounds sounds;
    [Inject]
    ViewFactory viewFactory;
    [Inject]
    Grid grid;
    [Inject]
    BoardView boardView;

    AnimationConfig.DoubleObjectiveRemoverGemPreGameBoosterAnimationConfig animationConfig
    {
      get { return configuration.core.animations.doubleObjectiveRemoverGemPreGameBooster; }
    }

    bool isActive;

    readonly AssetProxy<GameObject> activationEffectPrefab =
        AssetLoader.LoadLater<GameObject> ("FX/fx_activate_double_objective_remover", ".prefab");

    public void OnFetchPreGameBoosterTypes (List<string> boosterTypes)
    {
      boosterTypes.Add ("DoubleObjectiveRemoverGemPreGame");
    }

    public void OnLevelEnded ()
    {
      isActive = false;
    }

    public IEnumerator OnActivatePreGameBooster (Booster booster)
    {
      if (booster.type == "DoubleObjectiveRemoverGemPreGame") {
        sounds.doubleObjectiveRemoverGemActivation.Play();
        isActive = true;
        booster.Use ();
        user.Save ();

        // Headless runs skip the effect object but still wait below, so timing is the same with or
        // without views.
        if (!viewFactory.isHeadless) {
          Obj.CreateGameObject (activationEffectPrefab, boardView, grid.centerPosition);
        }

        yield return new WaitForSeconds (animationConfig.spawnDuration);
      }
    }

    /// <summary>
    /// Returns a configured extra count only while the booster is active; an OrgOrg combo reads its
    /// own config value, and any other case reads the normal one.
    /// </summary>
    [Default(0)]
    public int OnGetExtraSwappableObjectiveRemoversToSpawn (bool isOrgOrgCombo)
    {
      if (isActive) {
        return isOrgOrgCombo
          ? configuration.core.doubleObjectiveRemoverConfig.extraToSpawnOrgOrgCombo
          : configuration.core.doubleObjectiveRemoverConfig.extraToSpawnNormal;
      }

      return 0;
    }
  }

}
