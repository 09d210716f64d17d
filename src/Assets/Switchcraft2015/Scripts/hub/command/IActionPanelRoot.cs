/*
 * Gives callers a scene root's action panel as a MonoBehaviour; both hub roots implement it.
 */
using UnityEngine;

namespace alsanor.switchcraft.hub.Command {
    public interface IActionPanelRoot {
        MonoBehaviour ActionPanel { get; }
    }
}
