/*
 * Runs fly-to animations: FlyToLinear and FlyToBezier wrap a per-frame step function in a FlyTo
 * and queue it. Update calls Fly on each queued flight and drops any whose Fly returns false. The
 * step functions read the destination from target.entity.move.target each frame, so they follow a
 * target that moves. Clear destroys every queued view and empties the queue.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PuzzleCore
{
	public class FlyToTargetController : Controller, IUpdatable
	{
		public const float DefaulTimeoutForFindingTarget = 3f;
		private List<FlyTo> currentlyFlying = new List<FlyTo>();

		public FlyTo FlyToLinear(FlyTo.FindTarget findTarget, Transform view, Vector3 startPos, float timePerUnit,
			float timeout = DefaulTimeoutForFindingTarget, float delay = 0f)
		{
			var flyTo = new FlyTo(findTarget, view, startPos, timePerUnit, timeout, delay, LinearDoFly);
			currentlyFlying.Add(flyTo);
			return flyTo;
		}

		public FlyTo FlyToBezier(FlyTo.FindTarget findTarget, Transform view, Vector2 startPos, int degrees,
			float factor, float timePerUnit, float timeout = DefaulTimeoutForFindingTarget, float delay = 0f)
		{
			var p0 = Vector3.zero;
			var p1 = Vector3.zero;
			var p2 = Vector3.zero;
			var p3 = Vector3.zero;
			float currentTime = 0;
			bool firstTarget = true;

			// The closure holds p0 to p3, currentTime and firstTarget for this one flight. It
			// recomputes the control points only on the first step or when the destination
			// changes.
			var bezierFlyTo = new FlyTo(findTarget, view, startPos, timePerUnit, timeout, delay,
				(FlyTo flyTo, float time, float delta, bool changedDestination) =>
				{
					if (changedDestination || firstTarget)
					{
						var lastP0 = p0;
						var lastP3 = p3;
						p0 = flyTo.startPos;
						p3 = flyTo.target.entity.move.target;

						if (!firstTarget)
						{
							// On a retarget, this samples the old curve just ahead of the current
							// progress and aims p1 that way, so the path bends without a sharp
							// turn. The length of p1 from p0 is the distance times factor.
							Vector3 p1_new = CalculateBezierPoint(currentTime + 0.1f, lastP0, p1, p2, lastP3);
							p1 = p0 + (p1_new - p0).normalized * Vector3.Distance(p0, p3) * factor;
						}
						else
						{
							p1 = FlyToTargetController.CalculateBezierTangentPoint(p0, p3, factor, degrees);
						}

						p2 = FlyToTargetController.CalculateBezierTangentPoint(p3, p0, factor, -degrees);

						firstTarget = false;
					}

					currentTime = Mathf.Min(time / flyTo.duration, 1);

					if (flyTo.doGetModifiedMove != null)
					{
						currentTime = flyTo.doGetModifiedMove(flyTo, currentTime);
					}

					Vector3 tangentPoint = FlyToTargetController.CalculateBezierPoint(currentTime, p0, p1, p2, p3);
					return flyTo.UpdatePosition(tangentPoint);
				});

			currentlyFlying.Add(bezierFlyTo);
			return bezierFlyTo;
		}

		public void Update()
		{
			// Iterates backward so RemoveAt doesn't shift entries not yet visited.
			for (int i = currentlyFlying.Count - 1; i >= 0; i--)
			{
				FlyTo flyTo = currentlyFlying[i];

				if (!flyTo.Fly())
				{
					currentlyFlying.RemoveAt(i);
				}
			}
		}

		public bool HasSomethingFlying { get { return currentlyFlying.Count > 0; } }

		public void Clear()
		{
			foreach (FlyTo flyTo in currentlyFlying)
			{
				if (flyTo.view != null)
				{
					Obj.Destroy(flyTo.view.gameObject);
				}
			}

			currentlyFlying.Clear();
		}

		public static bool LinearDoFly(FlyTo flyTo, float time, float delta, bool changedDestination)
		{
			// Vector3.Lerp clamps its factor to 0..1, so the view holds at the target once time
			// passes duration.
			Vector3 newPosition = Vector3.Lerp(
				flyTo.startPos,
				flyTo.target.entity.move.target, // Position
				time / flyTo.duration);

			return flyTo.UpdatePosition(newPosition);
		}

		/// <summary>
		/// Rotates the p0-to-p3 direction about z and scales it; p0 (0,0,0), p3 (10,0,0), factor
		/// 0.5, degrees 90 gives (0,5,0).
		/// </summary>
		public static Vector3 CalculateBezierTangentPoint(Vector3 p0, Vector3 p3, float factor, float degrees)
		{
			var direction = p3 - p0;
			var rotation = Quaternion.Euler(0, 0, degrees);
			return p0 + rotation * direction * factor;
		}

		/// <summary>
		/// Cubic Bézier in Bernstein form: t 0 gives p0, t 1 gives p3, and t 0.5 gives 0.125 p0 +
		/// 0.375 p1 + 0.375 p2 + 0.125 p3.
		/// </summary>
		public static Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			float u = 1 - t;
			float tt = t * t;
			float uu = u * u;
			float uuu = uu * u;
			float ttt = tt * t;

			Vector3 p = uuu * p0;
			p += 3 * uu * t * p1;
			p += 3 * u * tt * p2;
			p += ttt * p3;

			return p;
		}
	}
}
