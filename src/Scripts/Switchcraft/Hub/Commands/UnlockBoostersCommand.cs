/*
 * Grants, one at a time in config index order, the boosters whose tutorial level the player's
 * capped current level has reached. Each booster not yet unlocked and not disabled as a pre-game
 * booster on that level is unlocked, selected and given the free tutorial amount. The command
 * saves and then yields on the unlock dialog before moving to the next booster.
 */
using System;
using System.Collections;
using System.Linq;
using PuzzleCore;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using alsanor.switchcraft.gameplay;

namespace alsanor.switchcraft.hub
{
    public class UnlockBoostersCommand : AsyncCommand
    {
        [Inject] protected UserDataModel _userDataModel = null;
        [Inject] protected IConfigService _configService = null;
        protected override IEnumerator Run() {
            int currentLevel = _commandFactory.Get<GetCurrentLevelCappedCommand>().Execute();
            Level pcLevel = _commandFactory.Get<GetPuzzleCoreLevelCommand>().Execute(currentLevel);

            var boosters = _configService.GetConfig<BoostersConfig>().boosters.Values
                .OrderBy(b => b.index);
            foreach (var boosterConfig in boosters)
            {
                // With >=, a booster whose level was passed earlier but that is still locked is
                // granted the next time this runs.
                if(currentLevel >= boosterConfig.tutorialAtLevel) {
                    Booster booster = _userDataModel.progress.GetBooster(boosterConfig);
                    // A booster disabled on the current level stays locked and is considered again
                    // on a later run, when the level may allow it.
                    bool isEnabledInCurrentlevel = !pcLevel.preGameBoosters.disabled.Contains(booster.type);
                    if(!booster.unlocked && isEnabledInCurrentlevel) {
                        booster.unlocked = true;
                        booster.selected = true;
                        // This is an assignment, not an addition, so any amount already held is
                        // replaced by the free tutorial amount.
                        booster.amount = boosterConfig.tutorialFreeAmount;
                        
                        // Saving before each dialog means the unlock is already stored if the
                        // dialog sequence is cut short.
                        _commandFactory.Get<SaveUserDataCommand>().Execute();
                        
                        yield return _commandFactory.Get<ShowModalDialogCommand<BoosterUnlockedDialogRoot>>()
                        .ExecuteAsync( (root) => {
                            root.Configure(booster);
                            return null;
                        } );
                    }
                }
                
            }
        }
    }
}
