/*
 * Pays for a booster bought during a round. It takes the config price from coins, adds the config
 * amount to the matching booster, saves, and refreshes the booster list view. It then adds the
 * same amount to the round's boostTileDestroyBought counter and sends a "buy" tracking event.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using PuzzleCore;

namespace alsanor.switchcraft.gameplay
{
    public class BuyInGameBoosterCommand : BaseCommand
    {
        [Inject] protected UserDataModel _userDataModel;
        [Inject] protected IConfigService _configService;
        [Inject] protected RoundModel _roundModel;
        
        public void Execute(BoostersConfig.BoostersConfigItem boosterConfig) {
            _userDataModel.progress.coins -= boosterConfig.price;
			_userDataModel.progress.GetBooster(boosterConfig).amount += boosterConfig.amount;

			_commandFactory.Get<SaveUserDataCommand>().Execute();
			Injector.Get<IBoosterListView>().Refresh();

            // The counter grows by the pack amount, not by one, e.g. buying a pack of 3 adds 3.
            _roundModel.boostTileDestroyBought += boosterConfig.amount;
            _commandFactory.Get<TrackInGameBoosterCommand>().Execute("buy");
        }
    }
}
