/*
 * LockInput adds a fresh token and UnlockInput removes that same token;
 * IsAnyBlockInputEngineLocked checks every engine FindObjectsOfType returns, not just one.
 */
using System.Collections.Generic;
using System.Linq;

namespace alsanor.spiritbubbles
{
    /// <summary>Input is blocked while any token it handed out is held.</summary>
    public class BlockInputEngine : BaseEngine, IBlockInputEngine
    {
        /// <summary>
        /// BlockInputToken does not override Equals, so tokens match by reference and two locks
        /// with the same reason stay separate.
        /// </summary>
        readonly List<BlockInputToken> _tokens = new List<BlockInputToken>();

        public static bool IsAnyBlockInputEngineLocked()
        {
            return FindObjectsOfType<BlockInputEngine>().Any(engine => engine._tokens.Count > 0);
        }

        public BlockInputToken LockInput(string reason)
        {
            var token = new BlockInputToken(reason);
            _tokens.Add(token);
            return token;
        }

        public void UnlockInput(BlockInputToken token)
        {
            // Removing a token that is not in this list, such as one removed before, does nothing.
            _tokens.Remove(token);
        }
    }
}
