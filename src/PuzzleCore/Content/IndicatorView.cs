/*
 * Draws link indicators between consecutive chain entities, clearing the old ones first. Each
 * indicator sits at the midpoint of its pair, rotated toward the later entity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
    class IndicatorView : View
    {
        GameObject indicatorPrefab;
		void Start()
		{
			indicatorPrefab = AssetLoader.Load<GameObject>("FX/IndicateLink", ".prefab", true);
		}

		public void UpdateIndicators(List<Entity> chain)
		{
			Obj.DestroyChildren(this);
			// Starting at 1 gives count - 1 links; empty or single-entity chains draw none.
			for (int i = 1; i < chain.Count; i++) {
				Vector3 from = chain[i-1].gridPosition;
				Vector3 to = chain[i].gridPosition;
				Vector3 direction = to - from;
				// A link from (0,0) to (1,1) gives a 45-degree rotation.
				float angle = Mathf.Atan2(direction.y, direction.x)*Mathf.Rad2Deg;
				Obj.CreateGameObject(indicatorPrefab, gameObject, (from+to)/2, Quaternion.Euler(0, 0, angle));
			}
		}
    }
}
