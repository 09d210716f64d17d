/*
 * Contract for setup, loading and saving progress, plus CI_Reset.
 */
namespace alsanor.switchcraft.application
{
	public interface ILocalUserDataService
	{
		void Init();
		void LoadProgress();
		void SaveProgress();
		void CI_Reset();
	}
}
