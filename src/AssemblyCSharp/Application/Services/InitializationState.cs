/*
 * Three lifecycle states of an initialization: not started, in progress, finished.
 */
namespace alsanor.switchcraft.application {
	public enum InitializationState {
		NotInitialized,
		Initializing,
		Initialized
	}
}
