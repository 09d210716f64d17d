/*
 * Spawns the configured color effect on the board view at this object's position and rotation,
 * then plays it with the given entity color.
 */
using UnityEngine;

namespace PuzzleCore
{
	public class SpawnFxOnHitView : MonoBehaviour
	{
		[SerializeField]
		private PlayFxWithColor fxPrefab;

		public void Spawn(EntityColor color, BoardView boardView)
		{
			PlayFxWithColor playFxWithColor = Obj.Create(fxPrefab, boardView, base.transform.position, base.transform.rotation);
			playFxWithColor.Play(color);
		}
	}
}
