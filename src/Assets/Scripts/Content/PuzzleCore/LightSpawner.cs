/*
 * At start, bakes a scale curve and a color gradient into 64-sample arrays. It passes them, with
 * the duration and an optional texture, to this renderer's shader through a material property
 * block. Effects are always added in the overall color, whatever color is requested.
 */
using UnityEngine;

namespace PuzzleCore
{
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	public class LightSpawner : EffectSpawner
	{
		private const int BAKE_ARRAY_LENGTH = 64;

		public float duration = 1f;

		public AnimationCurve scaleAnimation;

		public Gradient colorAnimation;

		public Color overallColor;

		public Texture2D lightTexture;

		private MaterialPropertyBlock propertyBlock;

		private float[] scaleValues = new float[BAKE_ARRAY_LENGTH];

		private Vector4[] colorValues = new Vector4[BAKE_ARRAY_LENGTH];

		protected override void Start()
		{
			base.Start();
			RefreshShaderValues();
		}

		private void RefreshShaderValues()
		{
			if (propertyBlock == null)
			{
				propertyBlock = new MaterialPropertyBlock();
			}
			for (int i = 0; i < BAKE_ARRAY_LENGTH; i++)
			{
				// Samples run from t = 0 to 63/64, so the curve's value at exactly 1 is never
				// baked.
				float t = (float)i / BAKE_ARRAY_LENGTH;
				scaleValues[i] = scaleAnimation.Evaluate(t);
				colorValues[i] = colorAnimation.Evaluate(t);
			}
			propertyBlock.SetFloat("_Duration", duration);
			propertyBlock.SetFloatArray("_ScaleAnimation", scaleValues);
			propertyBlock.SetVectorArray("_ColorAnimation", colorValues);
			// Without a texture, _MainTex is left as the material sets it.
			if ((bool)lightTexture)
			{
				propertyBlock.SetTexture("_MainTex", lightTexture);
			}
			// Values are pushed only in Start, so later edits to the public fields have no effect
			// until RefreshShaderValues runs again.
			GetComponent<Renderer>().SetPropertyBlock(propertyBlock);
		}

		public override void AddEffectAtPos(Vector3 position, Color32 color)
		{
			base.AddEffectAtPos(position, overallColor);
		}
	}
}
