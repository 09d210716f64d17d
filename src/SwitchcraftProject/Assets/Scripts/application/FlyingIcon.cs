/*
 * Holds the sprite renderer through which each spawned flying icon receives its sprite.
 */
using UnityEngine;

namespace alsanor.switchcraft.application
{
    public class FlyingIcon : MonoBehaviour
    {
        public SpriteRenderer spriteRenderer;
    }
}
