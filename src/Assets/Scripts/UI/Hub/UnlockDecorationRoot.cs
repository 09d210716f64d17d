/*
 * Scene root exposing its UnlockDecorationPanel as the action panel, which QuestConversationRoot
 * casts back after loading.
 */
using UnityEngine;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.hub.Command;

namespace alsanor.switchcraft.hub
{
	public class UnlockDecorationRoot : SceneRoot, IActionPanelRoot
	{
		public UnlockDecorationPanel unlockDecorationPanel;

		public MonoBehaviour ActionPanel { get { return unlockDecorationPanel; } }
	}
}
