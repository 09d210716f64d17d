/*
 * On start, shows one sprite picked at random from the list on this object's SpriteRenderer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
	public class RandomView : MonoBehaviour
	{
		public List<Sprite> sprites;

		private void Start()
		{
			GetComponent<SpriteRenderer>().sprite = sprites.Random();
		}
	}
}
