// Stand-in for DOTween's paths (PathType, PathMode, DG.Tweening.Plugins.Core.PathCore.Path): a path from where the
// tween starts through its waypoints, straight or Catmull-Rom (DOTween's end control points), travelled at constant
// speed, its length measured in `resolution` steps per segment. PathMode only orients the target in DOTween, which
// nothing here asks for.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum PathType { Linear, CatmullRom }

    public enum PathMode { Full3D = 1 }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    public class Path
    {
        readonly PathType type;
        readonly Vector3[] waypoints;
        readonly int resolution;
        Vector3[] points;   // control point, start, waypoints, control point
        float[] lengths;    // length travelled at each of the steps

        internal Path(PathType type, Vector3[] waypoints, int resolution)
        {
            this.type = type;
            this.waypoints = (Vector3[])waypoints.Clone();
            this.resolution = Math.Max(1, resolution);
        }

        internal Vector3 End => waypoints[waypoints.Length - 1];

        /// <summary>The point at the given fraction of the path's length, the path starting at start.</summary>
        internal Vector3 GetPoint(Vector3 start, float perc)
        {
            if (points == null) Build(start);
            float d = perc * lengths[lengths.Length - 1];
            int k = 1;
            while (k < lengths.Length - 1 && lengths[k] < d) k++;
            float span = lengths[k] - lengths[k - 1];
            return Curve((k - 1 + (span > 0 ? (d - lengths[k - 1]) / span : 0)) / resolution);
        }

        void Build(Vector3 start)
        {
            int n = waypoints.Length;
            points = new Vector3[n + 3];
            points[1] = start;
            waypoints.CopyTo(points, 2);
            points[0] = points[2];
            points[n + 2] = points[n + 1] + (points[n + 1] - points[n]);
            lengths = new float[n * resolution + 1];
            var prev = start;
            for (int k = 1; k < lengths.Length; k++)
            {
                var p = Curve((float)k / resolution);
                lengths[k] = lengths[k - 1] + Vector3.Distance(prev, p);
                prev = p;
            }
        }

        Vector3 Curve(float u)
        {
            int seg = Math.Min((int)u, waypoints.Length - 1);
            float t = u - seg;
            Vector3 a = points[seg], b = points[seg + 1], c = points[seg + 2], d = points[seg + 3];
            if (type == PathType.Linear) return Vector3.LerpUnclamped(b, c, t);
            return 0.5f * ((-a + 3f * b - 3f * c + d) * (t * t * t) + (2f * a - 5f * b + 4f * c - d) * (t * t) + (c - a) * t + 2f * b);
        }
    }
}
