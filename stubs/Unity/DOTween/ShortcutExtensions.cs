// Stand-in for DOTween's shortcuts (DG.Tweening.ShortcutExtensions) on the engine types that have them here:
// Transform, CanvasGroup and Material. Each tweens one value of its target, which becomes the tween's target.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(target, () => target.position, x => target.position = x, endValue, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(target, () => target.localPosition, x => target.localPosition = x, endValue, duration);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            DOTween.To(target, () => target.localPosition.x, x =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(x, p.y, p.z);
            }, endValue, duration);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            DOTween.To(target, () => target.localPosition.y, y =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(p.x, y, p.z);
            }, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(target, () => target.localScale, x => target.localScale = x, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        /// <summary>RotateMode.Fast: each angle takes the short way round, never beyond 360 degrees.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.To(target, () => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), endValue, duration,
                (from, to, t) => from + ShortWay(from, to) * t, null);

        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10) =>
            PathTween(target, () => target.position, x => target.position = x, new Path(pathType, path, resolution), duration);

        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10) =>
            PathTween(target, () => target.localPosition, x => target.localPosition = x, new Path(pathType, path, resolution), duration);

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            TweenManager.Add(new PunchTweener(target, () => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity));

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.To(target, () => target.alpha, x => target.alpha = x, endValue, duration);

        /// <summary>
        /// Unlike this stub, DOTween first checks that the material has the property; when it is
        /// missing, DOTween logs that and returns null instead of a tween.
        /// </summary>
        public static Tweener DOColor(this Material target, Color endValue, string property, float duration) =>
            DOTween.To(target, () => target.GetColor(property), x => target.SetColor(property, x), endValue, duration);

        static Tweener PathTween(Transform target, Func<Vector3> getter, Action<Vector3> setter, Path path, float duration) =>
            DOTween.To(target, getter, setter, path.End, duration, (start, end, t) => path.GetPoint(start, t), null);

        static Vector3 ShortWay(Vector3 from, Vector3 to)
        {
            var change = new Vector3(to.x > 360 ? to.x % 360 : to.x, to.y > 360 ? to.y % 360 : to.y, to.z > 360 ? to.z % 360 : to.z) - from;
            for (int i = 0; i < 3; i++)
            {
                float abs = Math.Abs(change[i]);
                if (abs > 180) change[i] = change[i] > 0 ? abs - 360 : 360 - abs;
            }
            return change;
        }
    }
}
