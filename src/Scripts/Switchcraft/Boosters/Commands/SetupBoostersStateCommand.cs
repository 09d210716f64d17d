/*
 * Brings the saved booster list in line with the booster config. For each configured booster that
 * progress has no entry for, it adds a locked Booster with the config's type and index. It then
 * copies tutorialAtLevel into unlocksAtLevel for every configured booster, new or existing, so a
 * changed config level also reaches existing saves.
 */
using PuzzleCore;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class SetupBoostersStateCommand : BaseCommand
    {
        [Inject] protected IConfigService _configService = null;
        [Inject] protected UserDataModel _userDataModel = null;

        public void Execute() {
            var boostersConfigs = _configService.GetConfig<BoostersConfig>().boosters.Values;

            foreach(var boosterConfig in boostersConfigs) {
                Booster booster = _userDataModel.progress.GetBooster(boosterConfig);
                // A null result is treated as a booster missing from the save. The new one starts
                // locked, and its amount is not set here.
                if(booster == null){
                    booster = new Booster {
                        type = boosterConfig.type,
                        unlocked = false,
                        index = boosterConfig.index,
                    };
                    _userDataModel.progress.boosters.Add(booster);
                }
                booster.unlocksAtLevel = boosterConfig.tutorialAtLevel;
            }
        }
    }
}
