/*
 * On Awake, loads the Engine prefab unless an Engine already exists.
 */
using UnityEngine;

namespace PuzzleCore
{
	public class CreateEngine : MonoBehaviour
	{
		void Awake()
		{
			if(!FindObjectOfType<Engine>())
			{
				Instantiate(Resources.Load<GameObject>("Engine"));
			}
		}
	}
}
