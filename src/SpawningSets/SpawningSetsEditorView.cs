/*
 * Runs the level editor panel that lists a level's spawning sets, plus an optional global
 * constraints list, in a dropdown and edits the one selected. UpdateDropdown is the entry point:
 * on first use it runs Init, which injects dependencies, builds the catalogue of spawnable brushes
 * and wires the buttons. It then rebuilds the options and selects the first, which regenerates the
 * entry rows. Rows are pooled in entryViews and hidden rather than destroyed. Set ids are kept
 * contiguous from zero: removing a set renumbers later sets and the grid fields that refer to
 * them, and a new set takes the current count as its id.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace PuzzleCore{
	public class SpawningSetsEditorView: MonoBehaviour {
		[SerializeField]
		RectTransform addEntryPanel;
		[SerializeField]
		LevelEditorDropdown addEntriesDropdown;
		[SerializeField]
		Button addEntry;
		[SerializeField]
		TMP_Dropdown dropdown;
		[SerializeField]
		RectTransform entriesContainer;
		[SerializeField]
		SpawningSetEntryView entryViewTemplate;
		[SerializeField]
		SpawningSetConfigView configView;

		[SerializeField]
		Button addButton;
		[SerializeField]
		Button removeButton;
		[SerializeField]
		Button duplicateSpawningSetButton;
		[SerializeField]
		Button addGlobalConstraintsButton;
		[SerializeField]
		Button addClickAwayBackgroundButton;

		[Inject]
		Events events;
		[Inject]
		Round round;
		[Inject]
		Brushes brushes;
		[Inject]
		BrushGroupPanel brushGroupPanel;
		[Inject]
		AlertView alertView;
		[Inject]
		Grid grid;

		/// <summary>
		/// Pool of row views where row i shows entry i of the current option; rows at or past the
		/// entry count are hidden and reused later.
		/// </summary>
		List<SpawningSetEntryView> entryViews = new List<SpawningSetEntryView>();
		/// <summary>
		/// One option per brush that has a spawnable component, filled once in Init and filtered
		/// for the add-entry dropdown.
		/// </summary>
		SpawningEntryOptionData[] allEntries;

		bool initialised;

		Level Level{
			get{
				return round.currentLevel;
			}
		}

		SpawningOptionData CurrentSpawningData{
			get{
				// Returns null when the dropdown has no options, because value 0 is then not below
				// a count of 0.
				return (dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value] as SpawningOptionData : null);
			}
		}

		/// <summary>
		/// Runs once, lazily from UpdateDropdown; injection must happen first because the brushes
		/// field is read straight afterwards.
		/// </summary>
		void Init(){
			Injector.Inject(this);

			allEntries = brushes.brushGroups.SelectMany(bg => {
				return bg.brushes;
			}).Select(b => {
				// Takes the first spawnable component of each brush; brushes without one give a
				// null key and are dropped by the next filter.
				return new KeyValuePair<BrushComponent, Sprite>(b.brushComponents.FirstOrDefault(c => {
					return c.spawnable;
				}) as BrushComponent, b.sprite);
			}).Where(kvp => {
				return kvp.Key != null;
			}).Select(kvp => {
				return new SpawningEntryOptionData(kvp.Key, kvp.Value);
			}).ToArray();
			
			addButton.onClick.AddListener(HandleAdd);
			removeButton.onClick.AddListener(HandleRemove);
			duplicateSpawningSetButton.onClick.AddListener(DuplicateSpawningSet);
			addGlobalConstraintsButton.onClick.AddListener(AddGlobalConstraints);
			addClickAwayBackgroundButton.onClick.AddListener(() => { ShowAddSpecificButtons(false); });
			
			dropdown.onValueChanged.AddListener(HandleDropdownChanged);

			entryViewTemplate.gameObject.SetActive(false);

			addEntry.onClick.AddListener(HandleAddEntry);
			
			initialised = true;
		}

		public void UpdateDropdown(){
			if(!initialised){
				Init();
			}
			
			List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
			// Sorts the level's own list in place, so options appear in id order and the global
			// constraints option, appended next, stays last.
			Level.spawningSets.Sort((a,b) => a.id.CompareTo(b.id));
			foreach(SpawningSet set in Level.spawningSets){
				options.Add(new SpawningOptionData(set));
			}
			
			if(Level.globalSpawningConstraints != null){
				options.Add(new SpawningOptionData(Level.globalSpawningConstraints));
			}

			dropdown.options = options;
			if(options.Count > 0){
				ChangeDropdown(0);
			}
		}

		/// <summary>
		/// Setting value to the index it already has raises no onValueChanged, so that case
		/// refreshes the label and calls the handler directly; without it, reselecting index 0
		/// after a rebuild would leave stale rows.
		/// </summary>
		void ChangeDropdown(int newValue){
			if(dropdown.value != newValue){
				dropdown.value = newValue;
			}else{
				dropdown.RefreshShownValue();
				HandleDropdownChanged(newValue);
			}
		}

		void HandleDropdownChanged(int value){
			GenerateEntries(CurrentSpawningData);
		}

		/// <summary>
		/// A null option hides every row and the add-entry panel.
		/// </summary>
		void GenerateEntries(SpawningOptionData optionData){
			if(optionData != null){
				for(int i = 0; i < optionData.AmountOfEntries; i++){
					InitEntryView(i, optionData, GetSprite(optionData.GetDefinition(i), optionData.GetConfiguration(i)));
				}

				HideSurplus(optionData.AmountOfEntries);
				UpdateAddEntryPanel(optionData.AlreadyUsedDefinitions);
			
				// Receives the set, which is null when the global constraints option is selected.
				configView.Init(optionData.set);
			}else{
				HideSurplus(0);
				addEntryPanel.gameObject.SetActive(false);
			}
		}

		void InitEntryView(int i, SpawningOptionData optionData, Sprite sprite){
			SpawningSetEntryView entryView = GetOrCreateEntryView(i);
			if(optionData.set != null){
				entryView.Init(optionData.set, i, sprite);
			}else{
				entryView.Init(optionData.globalConstraints, i, sprite);
			}
			
			entryView.onRemove = HandleRemoveEntry;
		}

		/// <summary>
		/// Adds at most one view per call, so callers must ask for indices in increasing order with
		/// no gaps.
		/// </summary>
		SpawningSetEntryView GetOrCreateEntryView(int index){
			if(entryViews.Count <= index){
				entryViews.Add(Obj.Create(entryViewTemplate, entriesContainer.gameObject));
			}

			return entryViews[index];
		}

		/// <summary>
		/// Appends the brush chosen in the add-entry dropdown with min 0 and max -1, plus weight
		/// 100 for a set entry, then builds its row. The add-entry dropdown omits used definitions,
		/// so this never adds a duplicate.
		/// </summary>
		void HandleAddEntry(){
			var data = addEntriesDropdown.options[addEntriesDropdown.value] as SpawningEntryOptionData;
			SpawningOptionData current = CurrentSpawningData;

			int index;
			if(current.set != null){
				index = current.set.entries.Count;
				current.set.entries.Add(new SpawningSet.Entry{
					definition = data.brush.definition,
					configuration = data.brush.configuration,
					max = -1,
					min = 0,
					weight = 100
				});
			}else{
				index = current.globalConstraints.Count;
				current.globalConstraints.Add(new SpawningConstraint{
					definition = data.brush.definition,
					configuration = data.brush.configuration,
					max = -1,
					min = 0
				});
			}

			InitEntryView(index, current, data.image);
			UpdateAddEntryPanel(current.AlreadyUsedDefinitions);
		}

		/// <summary>
		/// Moves the removed row to the end of the pool and of the sibling order so the remaining
		/// rows stay aligned with their entries. Example: with four entries, removing 1 shifts the
		/// rows for entries 2 and 3 to positions 1 and 2, their indices become 1 and 2, and
		/// HideSurplus(3) hides the moved row.
		/// </summary>
		void HandleRemoveEntry(int index){
			if(CurrentSpawningData.set != null){
				CurrentSpawningData.set.entries.RemoveAt(index);
			}else{
				CurrentSpawningData.globalConstraints.RemoveAt(index);
			}

			SpawningSetEntryView entryView = entryViews[index];
			entryViews.RemoveAt(index);
			entryViews.Add(entryView);
			entryView.GetComponent<RectTransform>().SetAsLastSibling();

			for(int i = index; i < CurrentSpawningData.AmountOfEntries; i++){
				entryViews[i].index--;
			}

			HideSurplus(CurrentSpawningData.AmountOfEntries);
			UpdateAddEntryPanel(CurrentSpawningData.AlreadyUsedDefinitions);
		}

		void HideSurplus(int amount){
			for(int i = amount; i < entryViews.Count; i++){
				// Hidden rows lose their remove callback; InitEntryView assigns it again when a
				// row is reused.
				entryViews[i].onRemove = null;
				entryViews[i].gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Rebuilds the addable list without the definition and configuration pairs already in use.
		/// It keeps the previous choice if the same option object is still listed; otherwise
		/// FindIndex gives -1, which clamps to 0. With nothing left to add, the panel is hidden.
		/// </summary>
		void UpdateAddEntryPanel(IEnumerable<string> alreadyUsedDefinitions){
			addEntryPanel.gameObject.SetActive(true);
			// Keeps the panel after all entry rows.
			addEntryPanel.SetAsLastSibling();

			TMP_Dropdown.OptionData current = addEntriesDropdown.CurrentElement;
			addEntriesDropdown.options = allEntries.Where(e => {
				return !alreadyUsedDefinitions.Contains(e.brush.DefinitionPlusConfiguration);
			}).Cast<TMP_Dropdown.OptionData>().ToList();
			if(addEntriesDropdown.options.Count > 0){
				if(current != null){
					addEntriesDropdown.value = Mathf.Clamp(addEntriesDropdown.options.FindIndex(e => {
						return e == current;
					}), 0, addEntriesDropdown.options.Count - 1);
				}else{
					addEntriesDropdown.value = 0;
				}
			}else{
				addEntryPanel.gameObject.SetActive(false);
			}
		}

		Sprite GetSprite(string definition, string configuration){
			// A null configuration is matched as empty, because the lookup compares brush
			// configurations by string equality.
			if(configuration == null){
				configuration = string.Empty;
			}
			return Array.Find(allEntries, e => {
				return e.brush.definition == definition && e.brush.configuration == configuration;
			}).image;
		}

		/// <summary>
		/// While global constraints exist, only a set can be added, so it duplicates directly;
		/// otherwise it shows the choice buttons with a click-away background.
		/// </summary>
		void HandleAdd(){
			if(Level.globalSpawningConstraints != null){
				DuplicateSpawningSet();
			}else{
				ShowAddSpecificButtons(true);
			}
		}
		
		void ShowAddSpecificButtons(bool show){
			addGlobalConstraintsButton.gameObject.SetActive(show);
			duplicateSpawningSetButton.gameObject.SetActive(show);
			addClickAwayBackgroundButton.gameObject.SetActive(show);
		}
		
		void HandleRemove(){
			if(CurrentSpawningData == null){
				return;
			}
			
			if(CurrentSpawningData.set != null){
				int idOfRemoved = CurrentSpawningData.set.id;

				var entities = grid.fields.Flatten();
				// Refuses to delete a set that a spawner or fluid spawner receiver on the grid
				// still references.
				if(entities.Any(f => { return f != null && ((f.type == "Spawner" || f.type == "FluidSpawnerReceiver") && f.spawning.id == idOfRemoved); })){
					alertView.Show("Grid contains spawner that use this spawning set. Remove or exchange them them before deleting the set.");
					return;
				}

				Level.spawningSets.Remove(CurrentSpawningData.set);
				
				// Fields referring to higher ids get their configuration set to the id minus one
				// and are re-initialised. Example: removing id 2 gives a field with id 4 the
				// configuration "3".
				entities.Where(f => { return f != null && f.spawning != null && f.spawning.id > idOfRemoved; }).ForEach(f => {
					f.configuration = (f.spawning.id - 1) + "";
					events.InitField(f);
				});
				
				// Shifts later sets down and renames their options; removing 1 from ids 0 to 3
				// leaves 0, 1, 2.
				Level.spawningSets.Where(s => { return s.id > idOfRemoved; }).ForEach(s => {
					s.id--;
					dropdown.options.Cast<SpawningOptionData>().First(o => { return o.set == s; }).text = "SpawningSet " + s.id;
				});
				
				UpdateBrushGroupAndUi();
			}else{
				Level.globalSpawningConstraints = null;
			}

			dropdown.options.Remove(CurrentSpawningData);
			// Clamps the old index to the shrunken list: with three options and the last selected,
			// index 2 becomes 1; an empty list gives 0, which clears the rows.
			ChangeDropdown(Mathf.Clamp(dropdown.value, 0, Mathf.Max(0, dropdown.options.Count - 1)));
		}
		
		void DuplicateSpawningSet(){
			ShowAddSpecificButtons(false);
			
			// Copies the selected set, or else the last set in the dropdown, or else a new empty
			// set.
			SpawningSet spawningSetToDuplicate = CurrentSpawningData?.set;
			if(spawningSetToDuplicate == null){
				spawningSetToDuplicate = dropdown.options.Cast<SpawningOptionData>().LastOrDefault(o => { return o.set != null; })?.set ?? new SpawningSet();
			}
			
			SpawningSet newSpawningSet = new SpawningSet();
			// The new set gets its own list, so adding or removing entries in one set leaves the
			// other unchanged.
			newSpawningSet.entries = new List<SpawningSet.Entry>(spawningSetToDuplicate.entries);
			newSpawningSet.minMoves = spawningSetToDuplicate.minMoves;
			// Using the count as the id relies on ids being exactly 0 to count minus one.
			newSpawningSet.id = Level.spawningSets.Count;
			Level.spawningSets.Add(newSpawningSet);
			
			SpawningOptionData newSpawningOptionData = new SpawningOptionData(newSpawningSet);

			// Inserts before a trailing global constraints option so that option stays last.
			if(dropdown.options.Count > 0 && ((SpawningOptionData)dropdown.options.Last()).globalConstraints != null){
				dropdown.options.Insert(dropdown.options.Count - 1, newSpawningOptionData);
			}else{
				dropdown.options.Add(newSpawningOptionData);
			}
			ChangeDropdown(dropdown.options.FindIndex(o => {
				return o == newSpawningOptionData;
			}));
			
			UpdateBrushGroupAndUi();
		}

		void UpdateBrushGroupAndUi(){
			events.LevelEditorSpawningSetsChanged(Level.spawningSets);
			brushGroupPanel.UpdateBrush();
		}
		
		/// <summary>
		/// Appends the option last; HandleAdd only offers this when no global constraints exist.
		/// </summary>
		void AddGlobalConstraints(){
			ShowAddSpecificButtons(false);
		
			Level.globalSpawningConstraints = new List<SpawningConstraint>();
			SpawningOptionData newSpawningOptionData = new SpawningOptionData(Level.globalSpawningConstraints);
			dropdown.options.Add(newSpawningOptionData);
			ChangeDropdown(dropdown.options.Count - 1);
		}
		
		/// <summary>
		/// Exactly one of set and globalConstraints is non-null, depending on the constructor used.
		/// </summary>
		class SpawningOptionData: TMP_Dropdown.OptionData { 
			public SpawningSet set; 
			public List<SpawningConstraint> globalConstraints;
		
			public SpawningOptionData(SpawningSet set): base("SpawningSet " + set.id) { 
				this.set = set; 
			} 
			
			public SpawningOptionData(List<SpawningConstraint> globalConstraints): base("Global Constraints") { 
				this.globalConstraints = globalConstraints; 
			} 
			
			public int AmountOfEntries{ 
				get{ return (set != null)? set.entries.Count : globalConstraints.Count; } 
			} 
			
			/// <summary>
			/// Each key joins definition and configuration, to be matched against a brush's
			/// DefinitionPlusConfiguration.
			/// </summary>
			public IEnumerable<string> AlreadyUsedDefinitions{ 
				get{ 
					if(set != null){ 
						return set.entries.Select(e => { return e.definition + e.configuration; }); 
					}
					return globalConstraints.Select(c => { return c.definition + c.configuration; }); 
				} 
			} 
			
			public string GetDefinition(int index){ 
				if(set != null){ 
					return set.entries[index].definition; 
				} 
				return globalConstraints[index].definition; 
			} 
			
			public string GetConfiguration(int index){ 
				if(set != null){ 
					return set.entries[index].configuration; 
				} 
				
				return globalConstraints[index].configuration; 
			} 
		} 
		
		/// <summary>
		/// Add-entry option showing the brush's definition plus configuration as its label, with
		/// its sprite.
		/// </summary>
		class SpawningEntryOptionData: TMP_Dropdown.OptionData { 
			public BrushComponent brush; 
		
			public SpawningEntryOptionData(BrushComponent brush, Sprite image): base(brush.DefinitionPlusConfiguration, image) { 
				this.brush = brush; 
			} 
		} 
	} 
}
