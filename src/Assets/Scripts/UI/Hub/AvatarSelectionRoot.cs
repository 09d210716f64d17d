/*
 * Scene root that exposes its avatar selection panel as the IActionPanelRoot action panel.
 */
using UnityEngine;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.hub.Command;

namespace alsanor.switchcraft.hub
{
	public class AvatarSelectionRoot : SceneRoot, IActionPanelRoot
	{
		public AvatarSelectionPanel avatarSelectionPanel;

		public MonoBehaviour ActionPanel { get { return avatarSelectionPanel; } }
	}
}
