/*
 * Stores a colour and sets it as the start colour of each particle system under this object.
 */
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>Sets the start colour of the effect's particle systems.</summary>
    public class FxParticleStartValues : MonoBehaviour
    {
        public Color32 color;

        public void SetColor(Color32 newColor)
        {
            color = newColor;
            // Inactive children are included, so they carry the colour before they are turned on.
            foreach (var particleSystem in GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = particleSystem.main;
                main.startColor = (Color)newColor;
            }
        }
    }
}
