/*
 * Plain view holder for one debug consequence row: two labels and a toggle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.hub
{
    public class DebugConsequencesPanel : MonoBehaviour {
        public TextMeshProUGUI questLabel, consequenceLabel;
        public Toggle toggle;
    }
}
