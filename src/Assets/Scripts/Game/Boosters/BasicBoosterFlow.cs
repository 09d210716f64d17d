/*
 * Default booster purchase handling: adds one to the booster's amount and reports success.
 */
namespace PuzzleCore
{
	public class BasicBoosterFlow : Feature
	{
		[Default(false)]
		public virtual bool OnBuyBooster(Booster booster)
		{
			booster.amount += 1;
			return true;
		}

		public void OnBoosterUsed(Booster booster)
		{
		}
	}
}
