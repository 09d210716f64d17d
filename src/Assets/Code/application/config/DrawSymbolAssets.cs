/*
 * Asset holding the symbol textures, a tiling pattern with its scroll speeds, win and lose ratio
 * thresholds, a brush prefab and a byte map hidden from the Inspector.
 */
using UnityEngine;

[CreateAssetMenu]
public class DrawSymbolAssets : ScriptableObject 
{
    public const int SAMPLE_RESOLUTION = 128;
    
	public const byte NEUTRAL = 0;
	public const byte VALID = 1;
	public const byte INVALID = 2;
	
	public Texture2D symbol;
	public Texture2D symbolInvalidMask;
	public Texture2D magicPatern;
	public float magicTilingSpeedX;
	public float magicTilingSpeedY;
	public float winAboveRatio;
	public float looseAboveRatio;
	public GameObject brushPrefab;

	[HideInInspector]
	public byte[] validityMap;
}
