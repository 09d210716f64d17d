/*
 * Sets one named shader color on every material and on the trail material of each listed particle
 * renderer.
 */
using UnityEngine;

namespace PuzzleCore
{
	public class RecolorParticleSystems : MonoBehaviour
	{
		public ParticleSystemRenderer[] renderers;

		public string propertyName = "_ColorA";

		public void Recolor(Color color)
		{
			foreach (ParticleSystemRenderer particleSystemRenderer in renderers)
			{
				// Renderer.materials hands back per-renderer instances, so only these renderers
				// change, not the shared material assets.
				for (int j = 0; j < particleSystemRenderer.materials.Length; j++)
				{
					particleSystemRenderer.materials[j].SetColor(propertyName, color);
				}
				particleSystemRenderer.trailMaterial.SetColor(propertyName, color);
			}
		}
	}
}
