// Stand-in for DOTween's UI, sprite and TextMeshPro modules (DOTweenModuleUI, DOTweenModuleSprite,
// ShortcutExtensionsTMPText): shortcuts on graphics, text, scroll views and sprite renderers.
using DG.Tweening.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsUI
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.ToAlpha(target, () => target.color, x => target.color = x, endValue, duration);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            DOTween.To(target, () => target.color, x => target.color = x, endValue, duration);

        public static Tweener DOMaxVisibleCharacters(this TMP_Text target, int endValue, float duration) =>
            DOTween.To(target, () => target.maxVisibleCharacters, x => target.maxVisibleCharacters = x, endValue, duration);

        /// <summary>
        /// DOTween's shortcut also takes an optional snapping flag that rounds the tweened value,
        /// but this stub has no such parameter and never rounds.
        /// </summary>
        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration) =>
            DOTween.To(target, () => target.verticalNormalizedPosition, x => target.verticalNormalizedPosition = x, endValue, duration);

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            DOTween.ToAlpha(target, () => target.color, x => target.color = x, endValue, duration);
    }
}
