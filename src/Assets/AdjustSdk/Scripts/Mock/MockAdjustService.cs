/*
 * Implements the Adjust wrapper with empty methods, so initializing and tracking have no effect.
 */
using UnityEngine;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application
{
    public class MockAdjustService : IAdjustService
    {
        public void Init()
        {
        }

        public void Track(string eventToken, bool trackOnce)
        {
        }
    }
}
