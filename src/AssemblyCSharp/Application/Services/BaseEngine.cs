using UnityEngine;

namespace alsanor.spiritbubbles {
	/// <summary>A scene behaviour bound in a context as a service.</summary>
	public abstract class BaseEngine : MonoBehaviour {
	}
}
