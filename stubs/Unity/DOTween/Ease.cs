// Stand-in for DOTween's eases (DG.Tweening.Ease, EaseFunction, DG.Tweening.Core.Easing.EaseManager): Robert
// Penner's equations as DOTween writes them, for the eases the game names and DOTween's default, OutQuad. The enum
// keeps DOTween's numbers.
using System;

namespace DG.Tweening
{
    public enum Ease { Linear = 1, InSine = 2, OutSine = 3, InQuad = 5, OutQuad = 6, OutCubic = 9, InOutQuint = 16, InBack = 26, OutBack = 27 }

    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        const float HalfPi = (float)(Math.PI / 2);

        /// <summary>The eased fraction (0 to 1, beyond for Back) at the given time of the given duration.</summary>
        public static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration, float overshootOrAmplitude, float period)
        {
            float t = time / duration;
            switch (easeType)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InQuad: return t * t;
                case Ease.OutCubic:
                    t -= 1;
                    return t * t * t + 1;
                case Ease.InOutQuint:
                    t *= 2;
                    if (t < 1) return 0.5f * t * t * t * t * t;
                    t -= 2;
                    return 0.5f * (t * t * t * t * t + 2);
                case Ease.InBack: return t * t * ((overshootOrAmplitude + 1) * t - overshootOrAmplitude);
                case Ease.OutBack:
                    t -= 1;
                    return t * t * ((overshootOrAmplitude + 1) * t + overshootOrAmplitude) + 1;
                default: return -t * (t - 2);   // OutQuad
            }
        }
    }
}
