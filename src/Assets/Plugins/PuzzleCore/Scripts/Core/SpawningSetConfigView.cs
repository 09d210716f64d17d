/*
 * Edits one SpawningSet in the level editor. The two text fields write parsed integers straight
 * into the bound set. The two dropdowns store a visual index and an effect index in the current
 * level's spawnerVisuals list, in an entry keyed by the set's id. Init binds the set, fills the
 * fields, rebuilds both dropdowns and hides the panel when the set is null.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class SpawningSetConfigView : MonoBehaviour
    {
        [SerializeField] private TMP_InputField minMoves;
        [SerializeField] private TMP_InputField minMoveCreationDistance;
        [SerializeField] private TMP_Dropdown visualDropdown;
        [SerializeField] private TMP_Dropdown effectDropdown;
        
        [Inject] private LevelEditorLevels levels;
        [Inject] private LevelEditorViewConfig levelEditorViewConfig;

        /// <summary>
        /// Shared by the text handlers and the dropdown closures, which act on whatever set is
        /// bound when a change arrives.
        /// </summary>
        private SpawningSet set;
        
        private void Start()
        {
            // Added once, unlike the dropdown listeners, so repeated Init calls do not stack text
            // handlers.
            minMoves.onValueChanged.AddListener(HandleMinMovesChanged);
            minMoveCreationDistance.onValueChanged.AddListener(HandleMinMovesCreationDistanceChanged);
        }

        public void Init(SpawningSet set)
        {
            // Init can run before injection has happened, so a null levels reference triggers
            // injection on demand.
            if (levels == null)
            {
                Injector.Inject(this);
            }
            this.set = set;
            // With a null set the fields keep their previous text, but the panel is hidden below.
            if (set != null)
            {
                minMoves.text = set.minMoves.ToString();
                minMoveCreationDistance.text = set.minMoveCreationDistance.ToString();
            }

            LoadSpawnerVisual();
            gameObject.SetActive(set != null);
        }

        private void HandleMinMovesChanged(string value)
        {
            // TryParse writes 0 on failure, so clearing the field or typing "abc" sets minMoves to
            // 0, while "12" sets 12.
            int.TryParse(value, out set.minMoves);
        }

        private void HandleMinMovesCreationDistanceChanged(string value)
        {
            int.TryParse(value, out set.minMoveCreationDistance);
        }

        private void LoadSpawnerVisual()
        {
            // Without a bound set or a configured prefab, the visual dropdown is hidden and the
            // effect dropdown is left untouched.
            if (set != null && levelEditorViewConfig.spawnerVisualPrefab != null)
            {
                var spriteView = levelEditorViewConfig.spawnerVisualPrefab.GetComponent<SpriteView>();
                if (spriteView != null)
                {
                    // Null sprites still get a "None" entry, so a dropdown index equals the
                    // sprite's index in the array and can be stored as spawnerVisualIndex.
                    visualDropdown.options = spriteView.sprites.Select(sprite =>
                        new TMP_Dropdown.OptionData(sprite ? sprite.name : "None", sprite)).ToList();
                    
                    // Clearing listeners drops closures from earlier Init calls, and resetting to
                    // 0 with no listener attached writes nothing to the level.
                    visualDropdown.onValueChanged.RemoveAllListeners();
                    visualDropdown.value = 0;
                    visualDropdown.onValueChanged.AddListener(value =>
                    {
                        if (levels.CurrentLevel.spawnerVisuals == null)
                        {
                            levels.CurrentLevel.spawnerVisuals = new();
                        }
                        // One entry per set id holds both indices. Whichever dropdown changes
                        // first creates it, and the other index keeps its default.
                        var spawnerVisual = levels.CurrentLevel.spawnerVisuals.FirstOrDefault(sv => sv.spawningId == set.id);
                        if (spawnerVisual != null)
                        {
                            spawnerVisual.spawnerVisualIndex = value;
                        }
                        else
                        {
                            levels.CurrentLevel.spawnerVisuals.Add(new SpawnerVisual
                            {
                                spawningId = set.id,
                                spawnerVisualIndex = value
                            });
                        }
                    });
                    
                    // A missing list or entry means no stored choice, so the dropdown falls back
                    // to 0. Setting a value here can fire the listener, which writes that same
                    // stored index back.
                    var existingSpawnerVisual = levels.CurrentLevel.spawnerVisuals?.FirstOrDefault(sv => sv.spawningId == set.id);
                    if (existingSpawnerVisual != null)
                    {
                        visualDropdown.value = existingSpawnerVisual.spawnerVisualIndex;
                    }
                    else
                    {
                        visualDropdown.value = 0;
                    }
                }
                else
                {
                    // A prefab without a SpriteView offers only a single "None" option.
                    visualDropdown.options = new() { new TMP_Dropdown.OptionData("None") };
                    visualDropdown.value = 0;
                }
                visualDropdown.gameObject.SetActive(true);
                SetupSpawnerEffectDropdown(levelEditorViewConfig.spawnerVisualPrefab, effectDropdown);
            }
            else
            {
                visualDropdown.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Mirrors the visual dropdown, but writes spawnerEffectIndex into the same per-set entry.
        /// </summary>
        private void SetupSpawnerEffectDropdown(EntityView prefab, TMP_Dropdown effectDropdown)
        {
            var spawnerEffect = prefab.GetComponent<FxSpawnerEffect>();
            if (spawnerEffect != null)
            {
                // Null effects are kept as "None" entries, so option indices match the effects
                // array.
                effectDropdown.options = spawnerEffect.effects.Select(effect =>
                    new TMP_Dropdown.OptionData(effect ? effect.name : "None")).ToList();
                
                effectDropdown.onValueChanged.RemoveAllListeners();
                effectDropdown.value = 0;
                effectDropdown.onValueChanged.AddListener(value =>
                {
                    if (levels.CurrentLevel.spawnerVisuals == null)
                    {
                        levels.CurrentLevel.spawnerVisuals = new();
                    }
                    var spawnerVisual = levels.CurrentLevel.spawnerVisuals.FirstOrDefault(sv => sv.spawningId == set.id);
                    if (spawnerVisual != null)
                    {
                        spawnerVisual.spawnerEffectIndex = value;
                    }
                    else
                    {
                        levels.CurrentLevel.spawnerVisuals.Add(new SpawnerVisual
                        {
                            spawningId = set.id,
                            spawnerEffectIndex = value
                        });
                    }
                });
                
                var existingSpawnerVisual = levels.CurrentLevel.spawnerVisuals?.FirstOrDefault(sv => sv.spawningId == set.id);
                if (existingSpawnerVisual != null)
                {
                    effectDropdown.value = existingSpawnerVisual.spawnerEffectIndex;
                }
                else
                {
                    effectDropdown.value = 0;
                }
            }
            else
            {
                // A prefab without an FxSpawnerEffect offers only "None", and no listener is
                // attached in this case.
                effectDropdown.options = new() { new TMP_Dropdown.OptionData("None") };
                effectDropdown.value = 0;
            }
        }
    }
}
