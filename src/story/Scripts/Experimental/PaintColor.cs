/*
 * Pairs a color with the sprite that represents it.
 */
using UnityEngine;

namespace alsanor.switchcraft.experimental
{
    public class PaintColor : MonoBehaviour
    {
        public Sprite colorSprite;
        public Color color;
    }
}
