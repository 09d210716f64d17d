/*
 * Scene root that exposes its find-object minigame panel as the IActionPanelRoot action panel.
 */
using UnityEngine;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.hub.Command;

namespace alsanor.switchcraft.hub
{
	public class FindObjectMinigameRoot : SceneRoot, IActionPanelRoot
	{
		public FindObjectMinigamePanel findObjectMinigamePanel;

		public MonoBehaviour ActionPanel { get { return findObjectMinigamePanel; } }
	}
}
