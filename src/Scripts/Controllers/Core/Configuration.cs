/*
 * Loads the core puzzle settings from the JSON text asset at Resources "Config/core" into a
 * CoreConfig, so the field initializers stand for anything the JSON leaves out. It then walks
 * public fields by reflection and gives any nested serializable config that is still null a fresh
 * instance, recursively. The editor settings are not touched here and keep their defaults.
 * CoreConfig also picks an asset's bundle mapping by bundle name.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace PuzzleCore
{
	/// <summary>The puzzle core's settings: <see cref="core"/> from Resources "Config/core", <see cref="editor"/>
	/// set by the level editor from "Config/editor".</summary>
	public class Configuration
	{
		public CoreConfig core = new CoreConfig();
		public LevelEditorConfig editor = new LevelEditorConfig();

		public Configuration()
		{
			// Resources.Load returns null for a missing asset; core then keeps its initializer
			// values.
			var json = Resources.Load<TextAsset>("Config/core");
			if (json != null && !string.IsNullOrEmpty(json.text))
			{
				// FromJsonOverwrite only sets the fields the JSON contains, so the other defaults
				// survive.
				JsonUtility.FromJsonOverwrite(json.text, core);
			}
			// Runs whether or not any JSON was loaded, so a nested config field left null gets an
			// instance either way.
			FillSerializableFields(core, 0);
		}

		/// <summary>As Unity's serializer does, gives every field of a serializable class a value.</summary>
		static void FillSerializableFields(object target, int depth)
		{
			foreach (var field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				var type = field.FieldType;
				// Only non-generic, non-abstract, non-array classes other than string are filled,
				// and only if the type itself carries [Serializable] and the field is not
				// [NonSerialized]; lists, arrays and value types are left as they are. The depth
				// limit ends the recursion even for a type that contains itself: a call at depth 6
				// skips every field.
				if (depth > 5 || !type.IsClass || type.IsAbstract || type.IsArray || type.IsGenericType || type == typeof(string)
					|| field.IsNotSerialized || !type.IsDefined(typeof(SerializableAttribute), false))
				{
					continue;
				}
				// An existing instance is kept; only a null gets a new one, which needs a public
				// parameterless constructor or Activator throws.
				var value = field.GetValue(target) ?? Activator.CreateInstance(type);
				field.SetValue(target, value);
				// Recurses into the instance so its own nested configs are filled too.
				FillSerializableFields(value, depth + 1);
			}
		}

		[Serializable]
		public class CoreConfig
		{
			/// <summary>
			/// Arrays start empty instead of null, so code that loops over them, as
			/// GetAssetBundleMappingForAssetPath does, works when the JSON omits them.
			/// </summary>
			public EntityColor[] colors = Array<EntityColor>.Empty;
			public Color[] rgbaColors = Array<Color>.Empty;
			public AnimationConfig animations = new AnimationConfig();
			public SuperGemCombosConfig superGemCombos = new SuperGemCombosConfig();
			public RainbowConfig rainbow = new RainbowConfig();
			public OrgConfig org = new OrgConfig();
			public LineGemConfig lineGem = new LineGemConfig();
			public BombGemConfig bombGem = new BombGemConfig();
			public LastHurrahConfig lastHurrah = new LastHurrahConfig();
			public DoubleObjectiveRemoverConfig doubleObjectiveRemoverConfig = new DoubleObjectiveRemoverConfig();
			public HintsConfig hintsConfig = new HintsConfig();
			public PowerUpConfig defaultPowerUpConfig = new PowerUpConfig();
			public int powerUpChargerValue = 1;
			public ClimbingGemConfig[] ClimbingGems = Array<ClimbingGemConfig>.Empty;
			public float checkObjectiveLostDelay = 1f;
			public bool checkSupergemMovesWhenRequestingReshuffle;
			public string[] levelDifficulty = Array<string>.Empty;
			public PoolingPrewarmPrefab[] poolingPrewarmPrefabs = Array<PoolingPrewarmPrefab>.Empty;
			public string assetBasePath;
			public AssetBundleMapping[] assetBundleMappings = Array<AssetBundleMapping>.Empty;
			public string LevelPathInsideResources;

			/// <summary>The mapping of the bundle the asset was assigned to, else the first mapping; null without mappings.</summary>
			public AssetBundleMapping GetAssetBundleMappingForAssetPath(IProxy proxy)
			{
				// The first mapping whose assetBundleName matches wins; later duplicates are
				// ignored.
				foreach (var mapping in assetBundleMappings)
				{
					if (mapping.assetBundleName == proxy.assetBundleName)
					{
						return mapping;
					}
				}
				// Example: for mappings [A, B] and a proxy in bundle "C", nothing matches and A is
				// returned.
				return assetBundleMappings.Length > 0 ? assetBundleMappings[0] : null;
			}
		}

		/// <summary>
		/// [Serializable] lets both JsonUtility and FillSerializableFields include this class as a
		/// field of CoreConfig.
		/// </summary>
		[Serializable]
		public class SuperGemCombosConfig
		{
			public bool removeAdditionalObjective;
			public float rainbowRainbowComboClearBoardDelay = 0.5f;
			public float rainbowColorReplacerComboClearBoardDelay = 0.5f;
		}

		[Serializable]
		public class OrgConfig
		{
			public bool comboHitsNeighbours;
		}

		[Serializable]
		public class LineGemConfig
		{
			public bool requireItemForHit;
			public bool turnLineGemDirectionOnLineGemHit;
		}

		[Serializable]
		public class BombGemConfig
		{
			public bool requireItemForHit;
		}

		[Serializable]
		public class DoubleObjectiveRemoverConfig
		{
			public int extraToSpawnNormal = 1;
			public int extraToSpawnOrgOrgCombo = 2;
		}

		[Serializable]
		public class HintsConfig
		{
			public bool favourSuperGemHintsOverNormalHints;
		}

		[Serializable]
		public class PoolingPrewarmPrefab
		{
			public string prefabPath;
			public int prewarmCount;
		}

		[Serializable]
		public class AssetBundleMapping
		{
			public string assetBundleName;
			public string basePath;
		}

		[Serializable]
		public class LevelEditorConfig
		{
			/// <summary>
			/// The level editor's default grid is 11 cells wide by 12 high.
			/// </summary>
			public int width = 11;
			public int height = 12;
		}
	}
}
