/*
 * Tells whether an entity exists, has spawning data and is a fluid receiver.
 */
namespace PuzzleCore{

    public static class EntityReceivingExtensions
    {
        public static bool IsReceiving(this Entity e) {
            return e != null && e.spawning != null && e.type == "FluidSpawnerReceiver";
        }
    }

}
