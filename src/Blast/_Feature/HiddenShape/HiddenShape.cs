/*
 * Tracks groups of grid cells that together hide one shape from a fixed catalogue, shows a view
 * over each group, and counts a shape as uncovered once every cell of it is destroyed. Cell
 * entities carry the shape id inside their configuration text, which OnInitField strips off and
 * OnLevelEditorSerializeEntity writes back. SetupHiddenShapes then gathers the cells by id into
 * the shared hiddenShapes map and drops any group that matches no catalogue entry. Shapes flagged
 * for random placement are moved onto free background cells when play starts, and the objective
 * target is kept at or below the number of shapes. The nested brush paints new shapes into the
 * same map in the level editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using PuzzleCore;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PuzzleCore {
    [RequiresFeatures(typeof(BackgroundField))]
    public class HiddenShape : Feature {
        /// <summary>
        /// Objective type string that links round objectives to this feature; every objective
        /// lookup here compares against it.
        /// </summary>
        public const string ObjectiveType = "HiddenShape";
        /// <summary>
        /// Keyed by shape id and shared by reference with each HiddenShapeBrush, so shapes painted
        /// in the editor are registered here directly.
        /// </summary>
        public Dictionary<int, HiddenShapeModel> hiddenShapes = new Dictionary<int, HiddenShapeModel>();

        [Inject] protected ViewFactory viewFactory;
        [Inject] protected Pool pool;
        [Inject] protected Round round;
        [Inject] protected Grid grid;
        [Inject] protected Configuration configuration;
        [Inject] protected DelayedActionSystem delayedActionSystem;
        [Inject] protected BoardView boardView;

        [Inject] private ObjectiveSystem objectiveSystem;
        [Inject] private LevelEditor levelEditor;
        [Inject] private Events events;

        /// <summary>
        /// Cached hidden-shape objective of the current round, or null when the level has none;
        /// OnEntityDestroyed does nothing while it is null.
        /// </summary>
        private Objective objective;

        /// <summary>
        /// Collects the ids to drop so that hiddenShapes is not changed while it is being
        /// enumerated.
        /// </summary>
        private readonly List<int> hiddenShapeKeysToRemove = new List<int>();
        private readonly AssetProxy<GameObject> hiddenShapeView = AssetLoader.LoadLater("Entities/HiddenShape", ".prefab");

        /// <summary>
        /// Free background cells that random placement may still use; cells are removed as shapes
        /// claim them, so two random shapes never overlap.
        /// </summary>
        private List<IntVector2> possiblePositions = new List<IntVector2>();
        /// <summary>
        /// Start cells that FindRandomPositionBottomLeft took out of possiblePositions during one
        /// search; they are put back before it returns.
        /// </summary>
        private List<IntVector2> triedPositions = new List<IntVector2>();
        /// <summary>
        /// Retry limit for random placement; because tries counts from 0, there are at most eleven
        /// passes before the fallback.
        /// </summary>
        private const int MAX_TRIES = 10;

        [Inject] private LevelEditorViewConfig levelEditorViewConfig;

        protected HiddenShapeAnimationConfig animationConfig {
            get { return configuration.core.animations.hiddenShape; }
        }

        /// <summary>
        /// Only fields whose definition is "H" or "R" carry a shape; "R" also marks the shape for
        /// random placement during play.
        /// </summary>
        public void OnInitField(Entity e) {
            bool isLetterId = e.definition == "H";
            bool isRandomLetterId = e.definition == "R";

            if (isLetterId || isRandomLetterId) {
                // Splits "<id><letter><rest>". For example, definition "H" with configuration
                // "12b1" gives split 2, id 12, definition "b" and configuration "1". First throws
                // when the configuration has no letter.
                int split = e.configuration.IndexOf(e.configuration.First(char.IsLetter));
                e.hiddenShape.id = int.Parse(e.configuration.Substring(0, split));
                e.hiddenShape.randomPosition = isRandomLetterId;
                e.definition = e.configuration.Substring(split, 1);
                e.configuration = e.configuration.Substring(split + 1);
            }
        }

        /// <summary>
        /// Builds the models and fixes the objective target, then randomizes placement only outside
        /// edit mode, so the editor keeps the authored positions.
        /// </summary>
        public void OnLevelInitialized() {
            SetupHiddenShapes();
            FindAndUpdateObjective();
            if (!levelEditor.inEditMode) {
                RandomizeRandomHiddenShapes();
            }
        }

        /// <summary>
        /// Rebuilds hiddenShapes from every pooled entity with a nonzero id; the first cell seen
        /// for an id decides whether that shape is random.
        /// </summary>
        private void SetupHiddenShapes() {
            hiddenShapes.Clear();
            hiddenShapeKeysToRemove.Clear();

            for (int i = 0; i < pool.entities.Count; i++) {
                Entity entity = pool.entities[i];
                if (entity.hiddenShape.id != 0) {
                    HiddenShapeModel model;
                    if (!hiddenShapes.TryGetValue(entity.hiddenShape.id, out model)) {
                        hiddenShapes[entity.hiddenShape.id] = model = new HiddenShapeModel(entity.hiddenShape.id);
                        model.randomPositionInGameplay = entity.hiddenShape.randomPosition;
                    }

                    model.hiddenPositions.Add(entity.gridPosition);
                }
            }

            foreach (KeyValuePair<int, HiddenShapeModel> hiddenShape in hiddenShapes) {
                // A group whose cells match no catalogue entry loses its id on every cell and is
                // removed, so it never counts toward the objective.
                if (FindShapeIndex(hiddenShape.Value) == -1) {
                    foreach (IntVector2 pos in hiddenShape.Value.hiddenPositions) {
                        grid.GetField(pos).hiddenShape.id = 0;
                    }

                    hiddenShapeKeysToRemove.Add(hiddenShape.Key);
                    if (levelEditor.runningInEditorScene) {
                        Log.Error("Invalid HiddenShape with id: " + hiddenShape.Value.id + " in level: " + round.currentLevel.id +
                                  " at grid position: " +
                                  hiddenShape.Value.BottomLeft + "will be removed! Please save the level again.");
                    }
                }
            }

            if (hiddenShapeKeysToRemove.Count > 0) {
                foreach (int key in hiddenShapeKeysToRemove) {
                    hiddenShapes.Remove(key);
                }

                // Runs again because the target computed before the removal still counts the
                // dropped shapes.
                FindAndUpdateObjective();
            }
        }

        /// <summary>
        /// Clears the ids of all random shapes, then places each one in turn on free cells. If one
        /// shape finds no room, the whole placement restarts from scratch. After MAX_TRIES
        /// restarts, the ids are written back at the positions stored in the models.
        /// </summary>
        private void RandomizeRandomHiddenShapes(int tries = 0) {
            SetHiddenShapeIdForFields(0);
            // Must follow the clearing so that the random shapes' own current cells count as free.
            FillPossiblePositions();

            foreach (HiddenShapeModel hiddenShape in hiddenShapes.Values) {
                if (hiddenShape.randomPositionInGameplay) {
                    IntVector2 originalBottomLeft = hiddenShape.BottomLeft;
                    // Offsets relative to BottomLeft, kept in cell order. ToList copies them so
                    // the loop below can overwrite hiddenPositions while it iterates the copy.
                    IEnumerable<IntVector2> normalizedPositions = hiddenShape.hiddenPositions.Select(p => p - originalBottomLeft).ToList();

                    IntVector2 newBottomLeft = FindRandomPositionBottomLeft(normalizedPositions);
                    // A negative x is the (-1,-1) result, meaning no start cell fits.
                    if (newBottomLeft.x >= 0) {
                        int index = 0;
                        foreach (IntVector2 pos in normalizedPositions) {
                            IntVector2 finalPos = newBottomLeft + pos;
                            Entity field = grid.GetField(finalPos);
                            field.hiddenShape.id = hiddenShape.id;
                            field.hiddenShape.randomPosition = true;

                            // Claimed cells leave the free pool so that later random shapes cannot
                            // land on them.
                            possiblePositions.Remove(finalPos);
                            // Writes back in the same order as the offsets, so the model keeps its
                            // cell order.
                            hiddenShape.hiddenPositions[index++] = finalPos;
                        }
                    } else {
                        if (tries < MAX_TRIES) {
                            RandomizeRandomHiddenShapes(tries + 1);
                        } else {
                            SetHiddenShapeIdForFields(-1);
                        }

                        // Ends this pass; the recursive call or the fallback has already handled
                        // the full placement.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes overwriteId to every cell of each random shape. At the default of -1 it writes
        /// the shape's own id instead, which restores the marks.
        /// </summary>
        private void SetHiddenShapeIdForFields(int overwriteId = -1) {
            foreach (HiddenShapeModel hiddenShape in hiddenShapes.Values) {
                if (hiddenShape.randomPositionInGameplay) {
                    foreach (IntVector2 pos in hiddenShape.hiddenPositions) {
                        grid.GetField(pos).hiddenShape.id = (overwriteId == -1) ? hiddenShape.id : overwriteId;
                    }
                }
            }
        }

        /// <summary>
        /// Draws random start cells until one has every offset cell free and returns it, or returns
        /// (-1,-1) once the pool is exhausted. The loop ends because each pass takes one entry out
        /// of possiblePositions.
        /// </summary>
        private IntVector2 FindRandomPositionBottomLeft(IEnumerable<IntVector2> normalizedPositions) {
            triedPositions.Clear();

            while (possiblePositions.Count > 0) {
                IntVector2 startPosition = possiblePositions.PopRandom();
                triedPositions.Add(startPosition);

                // check if all normalized positions are possible
                if (normalizedPositions.All(p => possiblePositions.Concat(triedPositions).Contains(startPosition + p))) {
                    // Tried starts are still free cells, which is why the check above also
                    // searches triedPositions. They go back to the pool here, and the caller
                    // removes only the cells it actually claims.
                    possiblePositions.AddRange(triedPositions);
                    return startPosition;
                }
            }

            // The same restore on failure, so a failed search leaves the pool as it was.
            possiblePositions.AddRange(triedPositions);
            return IntVector2.one * -1;
        }

        /// <summary>
        /// A free cell is a background field with no shape id; this runs after the random shapes'
        /// ids have been cleared.
        /// </summary>
        private void FillPossiblePositions() {
            possiblePositions.Clear();
            for (int x = 0; x < grid.size.x; x++) {
                for (int y = 0; y < grid.size.y; y++) {
                    Entity entity = grid.GetField(x, y);
                    if (entity.IsBackgroundField() && entity.hiddenShape.id == 0) {
                        possiblePositions.Add(entity.gridPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts each shape's cells by row, then column, before building its view, because
        /// FindShapeIndex compares the cells to a catalogue entry in order.
        /// </summary>
        public void OnAssetsLoaded() {
            foreach (HiddenShapeModel hiddenShape in hiddenShapes.Values) {
                hiddenShape.hiddenPositions.Sort(SortPositions);
                CreateView(hiddenShape);
            }
        }

        /// <summary>
        /// With autoAmount the target equals the shape count; otherwise it is capped, so a target
        /// of 5 with 3 shapes becomes 3.
        /// </summary>
        private void FindAndUpdateObjective() {
            objective = round.objectiveProgress.Find(o => o.type == HiddenShape.ObjectiveType);
            if (objective != null) {
                if (objective.autoAmount) {
                    objective.targetAmount = hiddenShapes.Count;
                } else {
                    objective.targetAmount = Mathf.Min(objective.targetAmount, hiddenShapes.Count);
                }
            }
        }

        /// <summary>
        /// Orders by y first, then by x, so (2,0) comes before (0,1).
        /// </summary>
        private int SortPositions(IntVector2 x, IntVector2 other) {
            int delta = x.y - other.y;
            if (delta != 0) {
                return delta;
            }

            return x.x - other.x;
        }

        /// <summary>
        /// Places the view at the shape's BottomLeft under the board view and picks its sprite by
        /// catalogue index.
        /// </summary>
        private void CreateView(HiddenShapeModel model) {
            model.view = Obj.CreateGameObject(hiddenShapeView, boardView, (Vector3)model.BottomLeft);

            SpriteView[] spriteViews = model.view.GetComponentsInChildren<SpriteView>();
            foreach (SpriteView spriteView in spriteViews) {
                spriteView.SetSprite(FindShapeIndex(model));
            }

            CenterSprite(model);

            // Tints random shapes magenta in edit mode so they can be told apart from fixed ones.
            if (model.randomPositionInGameplay && levelEditor.inEditMode) {
                foreach (SpriteRenderer spriteRenderer in model.view.GetComponentsInChildren<SpriteRenderer>()) {
                    spriteRenderer.color = Color.magenta;
                }
            }
        }

        /// <summary>
        /// Returns the index of the catalogue entry whose offsets equal the model's cells relative
        /// to BottomLeft, compared pairwise in stored order, or -1 if none does. The same cells in
        /// a different order do not match, which is why the positions are sorted first.
        /// </summary>
        private int FindShapeIndex(HiddenShapeModel model) {
            for (int ind = 0; ind < possibleShapes.Length; ind++) {
                bool foundSameShape = false;
                IntVector2[] shape = possibleShapes[ind];

                if (shape.Length == model.hiddenPositions.Count) {
                    foundSameShape = true;
                    IntVector2 bottomLeft = model.BottomLeft;
                    for (int i = 0; i < model.hiddenPositions.Count; i++) {
                        IntVector2 normalizedPos = model.hiddenPositions[i] - bottomLeft;
                        if (normalizedPos != shape[i]) {
                            foundSameShape = false;
                            break;
                        }
                    }
                }

                if (foundSameShape) {
                    return ind;
                }
            }

            return -1;
        }

        /// <summary>
        /// Each destroyed cell leaves its shape. When the last one goes, the objective counts at
        /// once, while the visual count rises only after the animation. The indexer requires the id
        /// to be a key in hiddenShapes.
        /// </summary>
        public void OnEntityDestroyed(Entity e) {
            if (objective != null && e.hiddenShape.id != 0) {
                HiddenShapeModel hiddenShape = hiddenShapes[e.hiddenShape.id];
                hiddenShape.hiddenPositions.Remove(e.gridPosition);
                if (hiddenShape.hiddenPositions.Count == 0) {
                    objective.currentAmount++;
                    ScaleHiddenShapeAndFlyToObjectiveView(hiddenShape.view, () => {
                        objective.currentAmountVisual++;
                    });
                }
            }
        }

        /// <summary>
        /// Plays the uncover clip when the view has an Animation, or else tweens its scale to 1.5;
        /// after uncoverLength the view flies to the objective. done is scheduled even for a null
        /// view, so the visual counter still advances.
        /// </summary>
        protected virtual void ScaleHiddenShapeAndFlyToObjectiveView(GameObject view, Action done) {
            if (view != null) {
                foreach (SpriteRenderer renderer in view.GetComponentsInChildren<SpriteRenderer>()) {
                    renderer.MoveToEffectsLayer();
                }

                Animation animation = view.GetComponent<Animation>();
                if (animation != null) {
                    animation.PlayIfAvailable("uncover_hidden_shape");
                } else {
                    view.transform.DOScale(Vector3.one * 1.5f, animationConfig.uncoverLength)
                        .SetEase(Ease.InBack, 2f);
                }

                delayedActionSystem.After(animationConfig.uncoverLength, () => {
                    objectiveSystem.FlyObjective(view, view.transform.position, objective, animationConfig.flyingLength);
                });
            }

            delayedActionSystem.After(animationConfig.uncoverLength + animationConfig.flyingLength, done);
        }

        /// <summary>
        /// For a sprite with a zero pivot, moves the view root forward by half the span from
        /// BottomLeft to TopRight and moves the sprite's parent back by the same amount. The art
        /// stays where it was, while the root sits mid-shape, which is the point the scale tween
        /// pivots on.
        /// </summary>
        private void CenterSprite(HiddenShapeModel model) {
            SpriteRenderer spriteRenderer = model.view.GetComponentInChildren<SpriteRenderer>();
            if (spriteRenderer != null && spriteRenderer.sprite != null && spriteRenderer.sprite.pivot == Vector2.zero) {
                Vector3 delta = ((Vector3)(model.TopRight - model.BottomLeft)) / 2;
                spriteRenderer.transform.parent.localPosition -= delta;
                model.view.transform.localPosition += delta;
            }
        }

        /// <summary>
        /// Claims special-objective targeting for this objective type only; returning false leaves
        /// other types to other handlers.
        /// </summary>
        public bool OnFillTargetsForSpecialObjective(SwappableObjectiveRemover.Targets targets, Entity org, Objective objective) {
            if (objective.type == HiddenShape.ObjectiveType) {
                targets.Set(EntityHiddenShapeBackgroundFieldExtensions.IsBackgroundFieldWithHiddenShape, -1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds two brushes, one fixed and one random, for each catalogue shape that has a sprite
        /// at the same index. First throws if the prefab has no sprite at all.
        /// </summary>
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups) {
            List<ABrush> brushes = new List<ABrush>();

            GameObject hiddenShape = AssetLoader.Load<GameObject>("Entities/HiddenShape", ".prefab", true);
            Sprite[] shapes = hiddenShape.GetComponentInChildren<SpriteView>().sprites;

            for (int i = 0; i < possibleShapes.Length; i++) {
                if (shapes.Length > i && shapes[i] != null) {
                    brushes.Add(new HiddenShapeBrush(possibleShapes[i], shapes[i], hiddenShapes));
                    brushes.Add(new HiddenShapeBrush(possibleShapes[i], shapes[i], hiddenShapes, true));
                }
            }

            Sprite representative = shapes.First(s => s != null);
            BrushGroup group = new BrushGroup("HiddenShape BrushGroup", representative, brushes, new BrushGroupHiddenShapeClearBrush(representative));
            brushGroups.Add(group);
        }

        /// <summary>
        /// autoAmount makes the target follow the number of shapes placed.
        /// </summary>
        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives) {
            possibleObjectives.Add(new Objective {
                type = HiddenShape.ObjectiveType,
                autoAmount = true
            });
        }

        public void OnLevelEditorInitField(Entity e) {
            FindAndUpdateObjective();
        }

        /// <summary>
        /// Writes the identifier, id, definition and configuration back to back, so "H" + 12 + "b"
        /// + "1" gives "H12b1", the form that OnInitField splits again.
        /// </summary>
        public bool OnLevelEditorSerializeEntity(Entity e, ref string serialized) {
            if (e.hiddenShape.id != 0) {
                string identifier = e.hiddenShape.randomPosition ? "R" : "H";
                serialized = identifier + e.hiddenShape.id + e.definition + e.configuration;
                return true;
            }

            return false;
        }

        /// <summary>
        /// After painting, any shape with a cell that is off the grid or no longer carries its id
        /// loses its view, the ids on its remaining cells and its model, so a partly overwritten
        /// shape vanishes whole.
        /// </summary>
        [Priority(100)]
        public void OnLevelEditorPaintEnded() {
            List<int> switchedHiddenShapes = new List<int>();

            foreach (HiddenShapeModel hiddenShape in hiddenShapes.Values) {
                foreach (IntVector2 position in hiddenShape.hiddenPositions) {
                    Entity entity = grid.GetFieldIfValid(position);
                    if (entity == null || entity.hiddenShape.id != hiddenShape.id) {
                        switchedHiddenShapes.Add(hiddenShape.id);

                        if (hiddenShape.view) {
                            Obj.Destroy(hiddenShape.view.gameObject);
                            // One mismatch is enough; once the view is gone, the inner loop stops.
                            break;
                        }
                    }
                }
            }

            foreach (int id in switchedHiddenShapes) {
                HiddenShapeModel hiddenShape = hiddenShapes[id];
                foreach (IntVector2 position in hiddenShape.hiddenPositions) {
                    Entity entity = grid.GetFieldIfValid(position);
                    if (IsBackgroundFieldWithHiddenShape(entity) && entity.hiddenShape.id == id) {
                        entity.hiddenShape.id = 0;
                    }
                }

                hiddenShapes.Remove(id);
            }

            // Only an automatic target is recounted here; a fixed target stays as set.
            Objective progressObjective = round.objectiveProgress.Find(x => x.type == HiddenShape.ObjectiveType);
            if (progressObjective != null && progressObjective.autoAmount) {
                progressObjective.targetAmount = hiddenShapes.Count;
            }
        }

        /// <summary>
        /// Returns true only for this objective type, after setting its target to the shape count.
        /// </summary>
        public bool OnLevelEditorUpdateAutoAmountObjective(Objective progressObjective) {
            if (progressObjective.type == HiddenShape.ObjectiveType) {
                progressObjective.targetAmount = hiddenShapes.Count;
                return true;
            }

            return false;
        }

        /// <summary>
        /// When a field moves by delta in the editor, the whole shape moves once. Only the cell
        /// that sorts first by p * delta, and whose neighbour behind it is not part of the same
        /// shape, shifts the view and every stored cell by delta.
        /// </summary>
        public void OnLevelEditorUpdateEntityPosition(Entity entity, IntVector2 oldPos) {
            if (IsBackgroundFieldWithHiddenShape(entity)) {
                IntVector2 delta = entity.move.target - oldPos;

                HiddenShapeModel model;
                if (hiddenShapes.TryGetValue(entity.hiddenShape.id, out model)) {
                    IntVector2 firstHiddenPosition = model.hiddenPositions.OrderBy(p => p * delta).First();
                    if (firstHiddenPosition == oldPos) {
                        Entity previousField = grid.GetFieldIfValid(oldPos - delta);
                        if (previousField == null || previousField.hiddenShape.id != entity.hiddenShape.id) {
                            Vector3 newPos = model.view.transform.position;
                            newPos.x += delta.x;
                            newPos.y += delta.y;
                            model.view.transform.position = newPos;

                            for (int i = 0; i < model.hiddenPositions.Count; i++) {
                                model.hiddenPositions[i] = model.hiddenPositions[i] + delta;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires a positive id, not merely a nonzero one.
        /// </summary>
        private bool IsBackgroundFieldWithHiddenShape(Entity field) {
            return field != null && field.type == "BackgroundField" && field.hiddenShape.id > 0;
        }
        
        /// <summary>
        /// Catalogue of shapes given as offsets. Each entry lists its cells by row, then column,
        /// the order SortPositions produces, because FindShapeIndex compares them element by
        /// element. The index also selects the sprite and the brush.
        /// </summary>
        private static readonly IntVector2[][] possibleShapes = {
            new[] { IntVector2.zero, IntVector2.right },
            new[] { IntVector2.zero, IntVector2.up },

            new[] { IntVector2.zero, IntVector2.right, IntVector2.right * 2 },
            new[] { IntVector2.zero, IntVector2.up, IntVector2.up * 2 },

            new[] { IntVector2.zero, IntVector2.right, IntVector2.right * 2, IntVector2.right * 3 },
            new[] { IntVector2.zero, IntVector2.up, IntVector2.up * 2, IntVector2.up * 3 },

            new[] { IntVector2.zero, IntVector2.right, IntVector2.right * 2, IntVector2.right * 3, IntVector2.right * 4 },
            new[] { IntVector2.zero, IntVector2.up, IntVector2.up * 2, IntVector2.up * 3, IntVector2.up * 4 },

            // The nxm forms
            new[] { IntVector2.zero, IntVector2.right, IntVector2.up, IntVector2.up + IntVector2.right },
            new[] { IntVector2.zero, IntVector2.right, IntVector2.right * 2, IntVector2.up, IntVector2.up + IntVector2.right, IntVector2.up + IntVector2.right * 2 },
            new[] { IntVector2.zero, IntVector2.right, IntVector2.up, IntVector2.up + IntVector2.right, IntVector2.up * 2, IntVector2.up * 2 + IntVector2.right },
            new[] { IntVector2.zero, IntVector2.right, IntVector2.right * 2, IntVector2.up, IntVector2.up + IntVector2.right, IntVector2.up + IntVector2.right * 2, IntVector2.up * 2, IntVector2.up * 2 + IntVector2.right, IntVector2.up * 2 + IntVector2.right * 2 },

            // The fancy forms
            new[] { IntVector2.zero, IntVector2.up, IntVector2.up + IntVector2.right, IntVector2.up * 2 },
            new[] { IntVector2.up * 0 + IntVector2.right, IntVector2.up, IntVector2.up * 1 + IntVector2.right, IntVector2.up * 2 + IntVector2.right },
            new[] { IntVector2.zero, IntVector2.up * 0 + IntVector2.right, IntVector2.right * 2, IntVector2.up * 1 + IntVector2.right },
            new[] { IntVector2.up * 0 + IntVector2.right, IntVector2.up, IntVector2.up * 1 + IntVector2.right, IntVector2.up + IntVector2.right * 2 },
            new[] { IntVector2.up * 0 + IntVector2.right, IntVector2.up, IntVector2.up * 1 + IntVector2.right, IntVector2.up + IntVector2.right * 2, IntVector2.up * 2 + IntVector2.right },
            new[] { IntVector2.zero, IntVector2.right, IntVector2.right * 2, IntVector2.up, IntVector2.up * 2 },
            new[] { IntVector2.zero, IntVector2.right, IntVector2.up * 0 + IntVector2.right * 2, IntVector2.up * 1 + IntVector2.right * 2, IntVector2.up * 2 + IntVector2.right * 2 },
            new[] { IntVector2.zero, IntVector2.up, IntVector2.up * 2, IntVector2.up * 2 + IntVector2.right, IntVector2.up * 2 + IntVector2.right * 2 },
            new[] { IntVector2.up * 0 + IntVector2.right * 2, IntVector2.up * 1 + IntVector2.right * 2, IntVector2.up * 2, IntVector2.up * 2 + IntVector2.right, IntVector2.up * 2 + IntVector2.right * 2 }
        };

        /// <summary>
        /// Editor brush for one catalogue shape; the random variant's name gets an "R" suffix.
        /// </summary>
        public class HiddenShapeBrush : ABrush {
            public HiddenShapeBrush(IntVector2[] shape, Sprite shapeSprite, Dictionary<int, HiddenShapeModel> shapes, bool randomPositionInGameplay = false)
                : base(shapeSprite.name + (randomPositionInGameplay ? "R" : string.Empty), shapeSprite) {
                brushComponents.Add(new HiddenShapeBrushComponent(shape, shapes, randomPositionInGameplay));
            }

            public class HiddenShapeBrushComponent : BrushComponent {
                [Inject] private HiddenShape hiddenShapeFeature;
                [Inject] private BrushGroupPanel brushGroupPanel;

                private readonly IntVector2[] shape;
                private readonly Dictionary<int, HiddenShapeModel> shapes;

                private readonly bool randomPositionInGameplay;

                public HiddenShapeBrushComponent(IntVector2[] shape, Dictionary<int, HiddenShapeModel> shapes, bool randomPositionInGameplay)
                    : base(Layer.Field, string.Empty, string.Empty, false) {
                    this.shape = shape;
                    this.shapes = shapes;
                    this.randomPositionInGameplay = randomPositionInGameplay;
                    layerIdForFadeSortingLayers = -1;
                }

                /// <summary>
                /// Registers a new model under the lowest free id and creates its view, then paints
                /// each cell with definition "H" or "R". The configuration is the id followed by
                /// the cell's previous background text, so id 3 over a cell with no background
                /// field gives "3b1".
                /// </summary>
                public override bool Paint(IntVector2 gridPosition) {
                    int id = GetFirstOpenId();

                    HiddenShapeModel model = new HiddenShapeModel(id);
                    model.hiddenPositions.AddRange(shape.Select(s => gridPosition + s));
                    model.randomPositionInGameplay = randomPositionInGameplay;
                    hiddenShapeFeature.CreateView(model);

                    shapes[id] = model;

                    definition = randomPositionInGameplay ? "R" : "H";
                    foreach (IntVector2 position in model.hiddenPositions) {
                        configuration = id + GetFieldConfig(position);
                        brushGroupPanel.lastPaintedGridPositions.Ensure(position);
                        base.Paint(position);
                    }

                    return true;
                }

                /// <summary>
                /// Keeps the existing background field's text, so painting a shape leaves the field
                /// under it unchanged; cells that are off the grid or not background fields get
                /// "b1".
                /// </summary>
                private string GetFieldConfig(IntVector2 gridPosition) {
                    Entity field = grid.GetFieldIfValid(gridPosition);
                    if (field != null && field.type == "BackgroundField") {
                        return field.definition + field.configuration;
                    }

                    return "b1";
                }

                /// <summary>
                /// Finds the first gap in the sorted ids, starting at 1: ids {1,2,4} give 3, {2}
                /// gives 1, and an empty map gives 1.
                /// </summary>
                private int GetFirstOpenId() {
                    IOrderedEnumerable<int> usedIds = shapes.Keys.OrderBy(id => id);
                    int lastUsedId = 0;
                    foreach (int usedId in usedIds) {
                        if (usedId - lastUsedId > 1) {
                            break;
                        }

                        lastUsedId = usedId;
                    }

                    return lastUsedId + 1;
                }
            }
        }
    }
}
