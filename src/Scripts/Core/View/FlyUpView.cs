using UnityEngine;

namespace PuzzleCore
{
    /// <summary>The sprite of a collected objective that flies up to the objective list.</summary>
    public class FlyUpView : MonoBehaviour
    {
        public SpriteRenderer spriteRenderer;

        public void SetSprite(Sprite sprite)
        {
            var target = spriteRenderer != null ? spriteRenderer : GetComponentInChildren<SpriteRenderer>();
            if (target != null)
            {
                target.sprite = sprite;
            }
        }
    }
}
