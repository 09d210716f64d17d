/*
 * Base for effects tinted by an entity color. Play does nothing unless a subclass overrides it.
 */
using UnityEngine;

namespace PuzzleCore
{
	public class PlayFxWithColor : MonoBehaviour
	{
		public virtual void Play(EntityColor color)
		{
		}
	}
}
