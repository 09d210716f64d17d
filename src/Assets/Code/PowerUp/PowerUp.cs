/*
 * Runs a power-up meter that fills as entities are destroyed and raises a charged event at 100,
 * plus the level-editor controls for per-level charge tables. OnTrigger records the entity ids of
 * each tap or destroy match as one move. OnEntityDestroyed looks up the entity type's charge
 * table, taking the level config before the default, and uses the multi table when the entity was
 * not in the last four recorded moves. Charge clamps the meter, updates the view and resets it
 * once full. Every editor action edits the level's config in place and then rebuilds the panel
 * through levelEditor.InitAdditionalConfigViews.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PuzzleCore
{
	public class PowerUp : Feature
	{
		[Inject] private Round round;
		[Inject] private PowerUpView view;
		[Inject] private Sounds sounds;
		[Inject] private Events events;
		[Inject] private Configuration configuration;

		/// <summary>
		/// The setter writes through to the current level, so assigning null removes that level's
		/// config entirely.
		/// </summary>
		private PowerUpConfig levelPowerUpConfig 
		{ 
			get { return round.currentLevel.powerUpConfig; }
			set { round.currentLevel.powerUpConfig = value; }
		}
		private PowerUpConfig defaultPowerUpConfig { get { return configuration.core.defaultPowerUpConfig; } }
		private bool IsEnabledForLevel
		{
			// && binds tighter than ||, so the feature is on when either the default or the level
			// config exists and is enabled.
			get { return defaultPowerUpConfig != null && defaultPowerUpConfig.enabled || levelPowerUpConfig != null && levelPowerUpConfig.enabled; }
		}

		/// <summary>
		/// The meter is clamped to this value, and the view gets value/targetValue as a 0 to 1
		/// fraction.
		/// </summary>
		public const float targetValue = 100f;
		public float value;
		[Inject] private LevelEditor levelEditor;
		[Inject] private Brushes brushes;
		private int definitionDropdownIndex;
		private int configDropdownIndex;

		public void OnLevelInitialized()
		{
			if(IsEnabledForLevel)
			{
				if(view != null)
				{
					view.Show();
				}
				// Clears the move history so ids recorded in the previous level cannot affect
				// single/multi selection.
				entitiesOfLastMoves.Clear();
				Reset();
			}
			else if(view != null)
			{
				view.Hide();
			}
		}

		[Priority(-1000)]
		public bool OnTrigger(Entity subject, TriggerType type, ref HitContext context)
		{
			if(IsEnabledForLevel)
			{
				if(type == TriggerType.Destroy || type == TriggerType.Tap)
				{
					AddMatchEntities(context.match);
				}
			}
			// Returns false in every case and only records the match.
			return false;
		}

		public void OnLevelEditorInitAdditionalConfigViews(LevelEditorAdditionalConfigView configView)
		{
			var container = configView.CreateVerticalGroup(null, typeof(PowerUp).Name);
			var enableToggle = configView.CreateToggle(container.gameObject, "Enabled");
			enableToggle.isOn = IsEnabledForLevel;
			enableToggle.onValueChanged.AddListener(EnablePowerupForLevel);
			
			if(levelPowerUpConfig != null && levelPowerUpConfig.enabled)
			{
				configView.CreateLabel(container.gameObject, $"Overwrite default values for {nameof(PowerUpConfig)}");
				var addDropdownGroup = configView.CreateHorizontalGroup(null, container.gameObject, TextAlignmentOptions.Left);
				
				var highLevelConfigu = new Dictionary<string, OptionDataGroup>();
				// A brush counts only when the first word of its name is one of EntityType's
				// constant values and it has a BrushComponent.
				var possibleEntityTypes = ReflectionUtil.GetConstantsValues(typeof(EntityType)).Cast<string>().ToArray();
				foreach(var group in brushes.brushGroups)
				{
					foreach(var brush in group.brushes)
					{
						var entityType = brush.name.Split(' ')[0];
						var entityBrushComponent = (BrushComponent) brush.brushComponents
							.FirstOrDefault(c => c is BrushComponent && possibleEntityTypes.Contains(entityType));
						if(entityBrushComponent != null)
						{
							int variation = 0;
							// An empty configuration maps to variation 0 and a numeric one to that
							// index; any other configuration skips the brush.
							if(entityBrushComponent.configuration == string.Empty || int.TryParse(entityBrushComponent.configuration, out variation))
							{
								if(!highLevelConfigu.TryGetValue(entityType, out var data))
								{
									data = new OptionDataGroup(group.sprite);
									highLevelConfigu[entityType] = data;
								}
								data.list.Add(new OptionData()
								{
									type = entityType,
									config = variation,
									sprite = brush.sprite
								});
							}
						}
					}
				}
				
				// Entity types that already have a level charge entry are left out of the add
				// dropdown.
				var highLevel = highLevelConfigu
					.Where(c => !levelPowerUpConfig.charge.Keys.Contains(c.Key))
					.Select(c => new TMP_Dropdown.OptionData(c.Key, c.Value.sprite)).ToArray();

				//sort default entries to top
				if(defaultPowerUpConfig != null)
				{
					var defaultChargeDict = defaultPowerUpConfig.charge;
					// Sorts descending on a bool, so types present in the default config come
					// first; Array.Sort is unstable, so order within each group is not kept.
					Array.Sort(highLevel, (d1, d2) => -1 * (defaultChargeDict.ContainsKey(d1.text).CompareTo(defaultChargeDict.ContainsKey(d2.text))));
				}

				var highLevelDropdown = configView.CreateDropdownWithImages(addDropdownGroup.gameObject, highLevel);
				var addEntityToLevelButton = configView.CreateButton(addDropdownGroup.gameObject, "+");
				addEntityToLevelButton.onClick.AddListener(() =>
				{
					// The dropdown was built from this same sorted array, so its selected index
					// maps directly into it.
					var entry = highLevel[highLevelDropdown.value];

					var chargeConfig = new PowerUpConfig.ChargeConfig();
					var config = GetOrCreateLevelPowerUpConfig();
					config.charge[entry.text] = chargeConfig;

					levelEditor.InitAdditionalConfigViews();
				});

				var charges = levelPowerUpConfig.charge;
				foreach(var _key in charges.Keys)
				{
					var key = _key;

					var entryGroup = configView.CreateVerticalGroup(container.gameObject, key, true);
					entryGroup.GetComponentInChildren<Button>().onClick.AddListener(() =>
					{
						levelPowerUpConfig.charge.Remove(key);
						levelEditor.InitAdditionalConfigViews();
					});

					var chargeConfig = charges[key];
					// Variations whose single slot is missing or negative are offered for adding,
					// and the rest get input rows below. Example: single [5,-1,3] with brush
					// variations 0 to 3 offers 1 and 3 and shows rows for 0 and 2.
					var existingEntries = highLevelConfigu.ContainsKey(key) ? highLevelConfigu[key].list
						.Where(c => chargeConfig.single == null || chargeConfig.single.Length <= c.config || chargeConfig.single[c.config] < 0).ToArray()
						: Array<OptionData>.Empty;
					var lowLevelOptionsToAdd = existingEntries.Select(
						c => new DropdownOptionWithObject<int>(c.config, key + " " + c.config, c.sprite)
					).ToArray();

					if(lowLevelOptionsToAdd.Length > 0)
					{
						var addSubLevelDropdownGroup = configView.CreateHorizontalGroup(null, entryGroup.gameObject, TextAlignmentOptions.Left);
						var lowLevelDropdown = configView.CreateDropdownWithImages(addSubLevelDropdownGroup.gameObject, lowLevelOptionsToAdd);
						var addSubEntityToLevelButton = configView.CreateButton(addSubLevelDropdownGroup.gameObject, "+");
						addSubEntityToLevelButton.onClick.AddListener(() =>
						{
							var option = lowLevelOptionsToAdd[lowLevelDropdown.value];

							if(chargeConfig.single == null || chargeConfig.single.Length <= option.value)
							{
								// Grows both arrays together to option.value+1 slots, passing -1
								// as the fill, so single and multi keep matching indexes.
								chargeConfig.single = chargeConfig.single.CreateExpandedArray(option.value + 1, -1);
								chargeConfig.multi = chargeConfig.multi.CreateExpandedArray(option.value + 1, -1);
							}
							// Starts at 0, then copies a positive default if one exists.
							// TryGetChargeValue falls back to slot 0, so a default single [10]
							// gives a new variation 2 the value 10.
							chargeConfig.single[option.value] = 0;
							chargeConfig.multi[option.value] = 0;
							if(defaultPowerUpConfig != null)
							{
								var defaultChargeConfig = defaultPowerUpConfig.GetChargeConfig(key);
								//set single value
								if(defaultChargeConfig != null && TryGetChargeValue(defaultChargeConfig.single, option.value.ToString(), out var defaultValueSingle))
								{
									chargeConfig.single[option.value] = defaultValueSingle;
								}

								//set multi value
								if(defaultChargeConfig != null && TryGetChargeValue(defaultChargeConfig.multi, option.value.ToString(), out var defaultValueMulti))
								{
									chargeConfig.multi[option.value] = defaultValueMulti;
								}
							}

							levelEditor.InitAdditionalConfigViews();
						});
					}

					var addedEntries = highLevelConfigu.ContainsKey(key)
						? highLevelConfigu[key].list.Except(existingEntries).ToArray()
						: Array<OptionData>.Empty;
					foreach(var _existing in addedEntries)
					{
						var existing = _existing;
						
						var subEntryGroup = configView.CreateHorizontalGroup(null, entryGroup.gameObject, TextAlignmentOptions.Left);
						
						configView.CreateImage(subEntryGroup.gameObject, existing.sprite)
							.GetComponent<LayoutElement>().minWidth = 30f;

						CreateInputField(configView, subEntryGroup.gameObject, chargeConfig.single, existing.config, "S");
						CreateInputField(configView, subEntryGroup.gameObject, chargeConfig.multi, existing.config, "M");
						
						var removeButton = configView.CreateButton(subEntryGroup.gameObject, "x");
						removeButton.GetComponent<LayoutElement>().minWidth = 40f;
						removeButton.onClick.AddListener(() =>
						{
							// With one slot left, the whole type is removed. If the removed
							// variation is the last slot, both arrays shrink by one. Otherwise its
							// slot is marked -1, which the lookup treats as unset.
							if(chargeConfig.single.Length == 1)
							{
								levelPowerUpConfig.charge.Remove(existing.type);
							}
							else if(chargeConfig.single.Length == existing.config + 1)
							{
								chargeConfig.single = chargeConfig.single.CreateShrinkedArray(1);
								chargeConfig.multi = chargeConfig.multi.CreateShrinkedArray(1);
							}
							else
							{
								chargeConfig.single[existing.config] = -1;
								chargeConfig.multi[existing.config] = -1;
							}
							levelEditor.InitAdditionalConfigViews();
						});
					}
				}
			}
		}

		public class OptionDataGroup
		{
			public Sprite sprite;
			public List<OptionData> list = new List<OptionData>();
			public OptionDataGroup(Sprite sprite)
			{
				this.sprite = sprite;
			}
		}
		public class OptionData
		{
			public string type;
			public int config;
			public Sprite sprite;
		}
		public class DropdownOptionWithObject<T> : TMP_Dropdown.OptionData
		{
			public T value;
			public DropdownOptionWithObject(T value, string text, Sprite image) : base(text, image)
			{
				this.value = value;
			}
		}
		/// <summary>
		/// Each entry holds the entity ids of one move, with the newest at the end.
		/// </summary>
		private readonly List<int[]> entitiesOfLastMoves = new List<int[]>(); 

		private static void CreateInputField(LevelEditorAdditionalConfigView configView, GameObject container, int[] charge, int index, string label)
		{
			// Edits write straight into the array that was passed in. Rebuilding the panel after
			// each structural change binds new fields to any replaced array.
			var input = configView.CreateInputField(container, label, charge[index].ToString());
			input.GetComponent<LayoutElement>().minWidth = 40f;
			// The parent's minimum width reuses targetValue, which is 100.
			input.transform.parent.GetComponent<LayoutElement>().minWidth = PowerUp.targetValue;
			input.onEndEdit.AddListener(value =>
			{
				charge[index] = int.Parse(value);
			});
		}

		/// <summary>
		/// Enabling creates the config if needed. Disabling clears only the flag, and drops the
		/// config only when it holds no charge entries, so the level's own values survive a toggle.
		/// </summary>
		private void EnablePowerupForLevel(bool enable)
		{
			if(enable)
			{
				GetOrCreateLevelPowerUpConfig().enabled = true;
				levelEditor.InitAdditionalConfigViews();
			}
			else if(!enable && levelPowerUpConfig != null)
			{
				levelPowerUpConfig.enabled = false;
				//only remove config if theres no level specific config to keep
				if(levelPowerUpConfig.charge.Count == 0)
				{
					levelPowerUpConfig = null;
					levelEditor.InitAdditionalConfigViews();
				}
			}
		}

		public PowerUpConfig GetOrCreateLevelPowerUpConfig()
		{
			if(levelPowerUpConfig == null)
			{
				levelPowerUpConfig = new PowerUpConfig();
				levelPowerUpConfig.enabled = true;
			}

			return levelPowerUpConfig;
		}

		public void Charge(float value, Vector3 globalSourcePosition = new Vector3())
		{
			// Example: 90 plus 25 is clamped to 100, the view receives 1.0, and the meter then
			// resets.
			this.value = Mathf.Min(targetValue, this.value + value);

			if(view != null)
			{
				view.Charge(this.value/targetValue, globalSourcePosition);
			}

			if(this.value >= targetValue)
			{
				// The reset happens before the event, so handlers see an empty meter.
				Reset ();
				events.PowerUpCharged();
				sounds.powerUpCharged.Play();
			}
		}

		private void Reset()
		{
			value = 0f;
		}

		#region OnEntityDestroyed charging
		public void OnEntityDestroyed(Entity e)
		{
			if(IsEnabledForLevel)
			{
				var levelChargeConfig = levelPowerUpConfig.TryGetChargeConfig(e.type);
				// A level entry for the type replaces the default table for that type; it is not
				// merged with it.
				var config = levelChargeConfig ?? defaultPowerUpConfig.TryGetChargeConfig(e.type);

				if(config != null)
				{
					// Only the four most recent moves are searched. An entity missing from them
					// gets the multi table when one exists, otherwise single.
					var multiBoost = !CheckIfDestroyedEntityPartOfMove(e, 4);
					var charge = multiBoost && config.multi != null ? config.multi : config.single;
					
					if(TryGetChargeValue(charge, e.configuration, out var chargeValue))
					{
						Charge(chargeValue, e.view != null ? e.view.transform.position : Vector3.zero);
					}
				}
			}
		}

		private void AddMatchEntities(Match match)
		{
			int[] entities = null;
			// Match entities are preferred, with the active entity as fallback. A match with
			// neither adds no move.
			if(match.entities.Count > 0)
			{
				entities = new int[match.entities.Count];
				for(int i = 0; i < entities.Length; i++)
				{
					entities[i] = match.entities[i].id;
				}
			}
			else if(match.activeEntity != null)
			{
				entities = new[] { match.activeEntity.id };
			}

			if(entities != null)
			{
				entitiesOfLastMoves.Add(entities);
			}
		}

		private bool CheckIfDestroyedEntityPartOfMove(Entity e, int lookupLastMoves = 4)
		{
			for(int i = 0; i < lookupLastMoves && i < entitiesOfLastMoves.Count; i++)
			{
				// Walks the history newest first.
				var ids = entitiesOfLastMoves[entitiesOfLastMoves.Count - 1 - i];

				for(int j = 0; j < ids.Length; j++)
				{
					if(ids[j] == e.id)
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Slot 0 is the base value, replaced by the slot for the parsed variation when that slot
		/// exists and is not -1. Example: charge [4,-1,7] gives 7 for "2", 4 for "1" or "5", and 0
		/// (false) for "abc". The method returns true only for a positive value.
		/// </summary>
		private bool TryGetChargeValue(int[] charge, string configuration, out int chargeValue)
		{
			chargeValue = 0;			
			if(charge != null && charge.Length > 0)
			{
				int entityVariation = 0;
				if(string.IsNullOrEmpty(configuration) || int.TryParse(configuration, out entityVariation))
				{
					chargeValue = charge[0];
					if(charge.Length > entityVariation && charge[entityVariation] != -1)
					{
						chargeValue = charge[entityVariation];
					}
				}
			}
			return chargeValue > 0;
		}
	}
}
