/*
 * Locks and unlocks input; each unlock takes the token its lock returned.
 */
namespace alsanor.spiritbubbles
{
    public interface IBlockInputEngine
    {
        BlockInputToken LockInput(string reason);
        void UnlockInput(BlockInputToken token);
    }
}
