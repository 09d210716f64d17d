/*
 * An IFacebookService implementation whose Initialize does nothing, so the Facebook SDK is never
 * started.
 */
namespace alsanor.switchcraft.application {
	public class MockFacebookService : IFacebookService {
		public void Initialize() {
			// do nothing
		}
	}
}
