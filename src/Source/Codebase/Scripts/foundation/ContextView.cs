using UnityEngine;

namespace alsanor.spiritbubbles.foundation
{
    /// <summary>The scene object a context belongs to.</summary>
    public class ContextView : MonoBehaviour
    {
        public Context context;
    }
}
