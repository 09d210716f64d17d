using UnityEngine.EventSystems;

namespace alsanor.spiritbubbles
{
    /// <summary>The event system of the game's scenes (Gameplay brings its own, so it is destroyed before).</summary>
    public class SpiritBubblesEventSystem : EventSystem
    {
    }
}
