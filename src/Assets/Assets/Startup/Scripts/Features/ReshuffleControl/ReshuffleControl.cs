/*
 * Handles reshuffle-control covers with the definition "rc" and a per-level list of colors that
 * must not reshuffle. At game start, each cover's flags (allowed, include view in animation,
 * preserve state) move onto the item in the same cell, and the cover is then destroyed. Items
 * whose color is in the level's list are barred from reshuffling when they are initialized. In the
 * level editor, the covers are kept and given their own views and brushes, they are serialized
 * back to "rc_" strings, and a panel edits the color list and the animation toggle. The config
 * property reads and writes straight through round.currentLevel, so editor changes land on the
 * level data.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class ReshuffleControl : Feature
    {
        [Inject] private Grid grid;
        [Inject] private Pool pool;
        [Inject] private Round round;
        [Inject] private LevelEditor levelEditor;
        [Inject] private LevelEditorViewConfig levelEditorViewConfig;
        
        [Inject] private BoardView boardView;
        [Inject] private Configuration configuration;

        /// <summary>
        /// A null value means the level has no reshuffle settings, so every reader below checks for
        /// null first.
        /// </summary>
        private ReshuffleConfig config
        {
            get { return round.currentLevel.reshuffle; }
            set { round.currentLevel.reshuffle = value; }
        }

        /// <summary>
        /// The color rule can only turn reshuffling off. For example, if the list holds the item's
        /// color, allowed becomes false and the animation flag is taken from the level config.
        /// Items that are already disallowed are skipped. Duplicate entries just set the same
        /// values twice.
        /// </summary>
        [Priority(50)]
        public void OnInitItem(Entity e)
        {
            if (e.reshuffle.allowed)
            {
                if (config != null && config.noReshuffleForColors != null)
                {
                    for (int i = 0; i < config.noReshuffleForColors.Count; i++)
                    {
                        if (e.color == config.noReshuffleForColors[i])
                        {
                            e.reshuffle.allowed = false;
                            e.reshuffle.includeViewInAnimationIfNotAllowed = config.includeViewInAnimation;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Needs a configuration string of at least three characters, each read as a flag where
        /// only '1' means true. Making the cover unhitable keeps it out of hit handling.
        /// </summary>
        public void OnInitCover(Entity e)
        {
            if (e.definition == "rc")
            {
                e.type = "ReshuffleControl";
                e.reshuffle.allowed = e.configuration[0] == '1';
                e.reshuffle.includeViewInAnimationIfNotAllowed = e.configuration[1] == '1';
                e.reshuffle.preserveState = e.configuration[2] == '1';
                e.hitable = false;
            }
        }

        /// <summary>
        /// Skipped in edit mode so the covers stay on the board for editing and serialization. A
        /// cover whose cell has no item is left in place.
        /// </summary>
        public void OnLevelInitialized()
        {
            if (levelEditor.inEditMode)
                return;
            var covers = grid.covers;
            var x = covers.GetLength(0);
            var y = covers.GetLength(1);

            for (var i = 0; i < x; i++) {
                for (var j = 0; j < y; j++) {
                    var cover = covers[i, j];
                    if (cover != null && cover.type == "ReshuffleControl")
                    {
                        var item = grid.GetItem(cover.gridPosition);
                        if (item != null)
                        {
                            // The settings are handed over before the cover is destroyed, because
                            // afterwards the cover's data is gone.
                            item.reshuffle = cover.reshuffle;

                            pool.DestroyEntity(cover);
                            cover.DestroyViewIfExisting();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true to mark the entity as handled. The flags are written in the order
        /// OnInitCover reads them. For example, a cover that is not allowed, includes its view and
        /// does not preserve state serializes to "rc_010".
        /// </summary>
        public bool OnLevelEditorSerializeEntity(Entity e, ref string serialized)
        {
            if (e != null && e.type == "ReshuffleControl") {
                serialized = "rc_" + (e.reshuffle.allowed ? "1" : "0")
                                   + (e.reshuffle.includeViewInAnimationIfNotAllowed ? "1" : "0")
                                   + (e.reshuffle.preserveState ? "1" : "0");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any existing view is destroyed before a new one is created, so re-initializing does not
        /// stack views. Sprite choice: not allowed with view gives 1, not allowed without view
        /// gives 0, allowed with preserve state gives 2. Allowed without preserve state leaves
        /// spriteIndex unchanged.
        /// </summary>
        public virtual void OnLevelEditorInitCover(Entity e)
        {
            if (e.definition == "rc")
            {
                if ((bool)e.view)
                    Obj.Destroy(e.view);

                e.view = Obj.Create<EntityView>(levelEditorViewConfig.reshuffleControl,
                                      boardView,
                                      (Vector3)e.position);
                e.view.entity = e;

                if (!e.reshuffle.allowed)
                    e.spriteIndex = e.reshuffle.includeViewInAnimationIfNotAllowed ? 1 : 0;
                else if (e.reshuffle.preserveState)
                    e.spriteIndex = 2;
            }
        }
        /// <summary>
        /// The prefab's SpriteView must hold at least three sprites, one for each brush. The filter
        /// rule restricts placement to cells whose item is a Gem.
        /// </summary>
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var sprites = levelEditorViewConfig.reshuffleControl.GetComponentInChildren<SpriteView>().sprites;
            var brushes = new List<ABrush>();

            var allowedRule = FilterRule.Create(Layer.Item, "o", FilterRule.Type.Allowed, new[] { "Gem" });
            brushes.Add(new SimpleBrush(Layer.Cover, "ReshuffleControl", "rc", "_000", sprites[0], new[] { allowedRule }));
            brushes.Add(new SimpleBrush(Layer.Cover, "ReshuffleControl", "rc", "_010", sprites[1], new[] { allowedRule }));
            brushes.Add(new SimpleBrush(Layer.Cover, "ReshuffleControl", "rc", "_101", sprites[2], new[] { allowedRule }));

            var group = new BrushGroup("ReshuffleControl", sprites[0], brushes);
            brushGroups.Add(group);
        }

        public void OnLevelEditorInitAdditionalConfigViews(LevelEditorAdditionalConfigView configView) {
            var vgroup = configView.CreateVerticalGroup(null, "No Reshuffle for Colors", false);
            var group = configView.CreateHorizontalGroup(null, vgroup.gameObject);
            var gemSprites = AssetLoader.Load<EntityView>("Entities/Gem").GetComponentInChildren<SpriteView>().sprites;
            // The dropdown offers only colors not already in the list, so the same color cannot be
            // picked twice through it.
            var filteredColorList = from c in configuration.core.colors where config == null || config.noReshuffleForColors == null || !config.noReshuffleForColors.Contains(c) select c;
            // Gem sprites are indexed by the color's enum value, so the Gem prefab's sprite order
            // must follow EntityColor.
            var optionsDataList = from c in filteredColorList select new TMP_Dropdown.OptionData() {text = c.ToString(), image = gemSprites[(int)c]};
            var dropdown = configView.CreateDropdownWithImages(group.gameObject, optionsDataList);
            var button = configView.CreateButton(group.gameObject, "+");
            button.onClick.AddListener(() =>
                {
                if (config == null) {
                    config = new ReshuffleConfig();
                }
                if (config.noReshuffleForColors == null) {
                    config.noReshuffleForColors = new List<EntityColor>();
                }
                // The option text is parsed back into the enum, then the whole panel is rebuilt so
                // the new row appears and the dropdown shrinks.
                config.noReshuffleForColors.Add(EnumUtil.Parse<EntityColor>(dropdown.options[dropdown.value].text));
                levelEditor.InitAdditionalConfigViews();
            });
            if (config != null && config.noReshuffleForColors != null) {
                for (int i = 0; i < config.noReshuffleForColors.Count; i++) {
                    var color = config.noReshuffleForColors[i];
                    var group2 = configView.CreateHorizontalGroup(color.ToString(), vgroup.gameObject);
                    configView.CreateImage(group2.gameObject, gemSprites[(int)color]).GetComponent<LayoutElement>().preferredWidth = 30;
                    var button2 = configView.CreateButton(group2.gameObject, "x");
                    // A copy per iteration is needed because the lambda would otherwise capture
                    // the loop variable shared by all iterations.
                    var index = i;
                    button2.onClick.AddListener(() => {
                        config.noReshuffleForColors.RemoveAt(index);
                        if (config.noReshuffleForColors.Count == 0) {
                            // An emptied list is reset to null, which hides the rows and the
                            // toggle on the rebuild.
                            config.noReshuffleForColors = null;
                        }
                        levelEditor.InitAdditionalConfigViews();
                    });
                }
                var toggle = configView.CreateToggle(vgroup.gameObject, "Include Views in Animation");
                toggle.isOn = config.includeViewInAnimation;
                toggle.onValueChanged.AddListener((value) => {
                    config.includeViewInAnimation = value;
                });
            }
        }
    }
}
