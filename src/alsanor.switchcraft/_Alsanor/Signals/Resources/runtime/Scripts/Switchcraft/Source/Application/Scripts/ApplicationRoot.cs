/*
 * Declares a SceneRoot subclass that adds no members of its own.
 */
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class ApplicationRoot : SceneRoot
    {
    }
}
