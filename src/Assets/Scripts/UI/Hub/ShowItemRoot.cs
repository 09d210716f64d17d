/*
 * Scene root exposing its ShowItemPanel as the action panel, which QuestConversationRoot casts
 * back after loading.
 */
using UnityEngine;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.hub.Command;

namespace alsanor.switchcraft.hub
{
	public class ShowItemRoot : SceneRoot, IActionPanelRoot
	{
		public ShowItemPanel showItemPanel;

		public MonoBehaviour ActionPanel { get { return showItemPanel; } }
	}
}
