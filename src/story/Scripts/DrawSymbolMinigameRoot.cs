/*
 * Scene root that exposes the draw-symbol panel as its action panel.
 */
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.hub.Command;

namespace alsanor.switchcraft.hub
{
    public class DrawSymbolMinigameRoot : SceneRoot, IActionPanelRoot
    {
        public DrawSymbolMinigamePanel drawSymbolMinigamePanel;
        public UnityEngine.MonoBehaviour ActionPanel { get { return drawSymbolMinigamePanel; } }
    }
}
