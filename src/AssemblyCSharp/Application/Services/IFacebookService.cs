/*
 * Contract for a Facebook service that exposes a single Initialize method.
 */
namespace alsanor.switchcraft.application {
	public interface IFacebookService {
		void Initialize();
	}
}
