// Stand-in for UnityEngine.AnimationCurve, Keyframe, Gradient and LayerMask: curves evaluated between their keys
// (Hermite, as Unity does), colour gradients, and layer names given numbers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Curves, gradients and layer numbers carry only the fields the game reads; this Keyframe has
    /// no inWeight, outWeight or weightedMode, unlike Unity's, so Evaluate always treats a curve as
    /// unweighted Hermite.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            var last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (keys[i].time < time) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
                 + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public Color Evaluate(float time)
        {
            var c = Blend(colorKeys, k => k.time, (a, b, t) => Color.Lerp(a.color, b.color, t), Color.white, time);
            c.a = Blend(alphaKeys, k => k.time, (a, b, t) => Mathf.Lerp(a.alpha, b.alpha, t), 1f, time);
            return c;
        }

        static TResult Blend<TKey, TResult>(TKey[] keys, Func<TKey, float> timeOf, Func<TKey, TKey, float, TResult> lerp, TResult none, float time)
        {
            if (keys.Length == 0) return none;
            if (keys.Length == 1 || time <= timeOf(keys[0])) return lerp(keys[0], keys[0], 0);
            for (int i = 1; i < keys.Length; i++)
                if (time <= timeOf(keys[i]))
                    return lerp(keys[i - 1], keys[i], (time - timeOf(keys[i - 1])) / (timeOf(keys[i]) - timeOf(keys[i - 1])));
            return lerp(keys[keys.Length - 1], keys[keys.Length - 1], 0);
        }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>The number of a layer by name; a name the project uses gets the next free number.</summary>
        public static int NameToLayer(string layerName)
        {
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            // Unity returns -1 for a name that has no layer. This stub instead adds the name and
            // returns a new number, with no limit of 32 layers.
            names.Add(layerName);
            return names.Count - 1;
        }
    }
}
