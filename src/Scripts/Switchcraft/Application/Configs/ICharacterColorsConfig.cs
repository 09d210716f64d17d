/*
 * Looks up a color and a display name for each character string.
 */
using UnityEngine;

namespace alsanor.switchcraft.application
{
    public interface ICharacterColorsConfig
    {
        Color GetColor(string character);
        string GetDisplayName(string character);
    }
}
