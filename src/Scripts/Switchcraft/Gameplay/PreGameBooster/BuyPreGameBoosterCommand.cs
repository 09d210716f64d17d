/*
 * Buys a booster before a round starts. It takes the config price from coins, adds the config
 * amount to the matching booster and marks that booster selected. It saves before sending a "buy"
 * tracking event, so the event follows the stored purchase.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using Alsanor.Services.Tracking;

namespace alsanor.switchcraft.gameplay
{
    public class BuyPreGameBoosterCommand : BaseCommand
    {
        [Inject] protected UserDataModel _userDataModel;
        [Inject] protected IConfigService _configService;
        
        public void Execute(BoostersConfig.BoostersConfigItem boosterConfig) {
            _userDataModel.progress.coins -= boosterConfig.price;
			var booster = _userDataModel.progress.GetBooster(boosterConfig);
			booster.amount += boosterConfig.amount;
			booster.selected = true;
			
			_commandFactory.Get<SaveUserDataCommand>().Execute();
            _commandFactory.Get<TrackPreGameBoosterCommand>().Execute("buy");
        }
    }
}
