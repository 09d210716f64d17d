/*
 * A scene root that exposes its name-entry panel through IActionPanelRoot, so code that uses that
 * interface can reach the panel.
 */
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.hub.Command;
using UnityEngine;

namespace alsanor.switchcraft.hub
{
	public class EnterPlayerNameRoot : SceneRoot, IActionPanelRoot
	{
		public EnterPlayerNamePanel enterPlayerNamePanel;

		#region IActionPanelRoot implementation

		public MonoBehaviour ActionPanel
		{
			get
			{
				return this.enterPlayerNamePanel;
			}
		}

		#endregion
	}

}
