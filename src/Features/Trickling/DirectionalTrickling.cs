/*
 * Handles directions for trickling: it maps a move between cells to a Direction, reverses one,
 * rotates spawners in the level editor, confirms a random direction in the last-hurrah round, and
 * adds a level-editor dropdown for the trickling mode. That mode lives in the current level's
 * trickling config, so reads and writes go straight to the loaded level.
 */
using UnityEngine;
using System.Linq;

namespace PuzzleCore
{
    [RequiresFeatures(typeof(TricklingSystem))]
    public class DirectionalTrickling : Feature
    {
        [Inject] Grid grid;
        [Inject] Spawner spawner;
        [Inject] Round round;
        [Inject] Configuration configuration;
        [Inject] Events events;

        TricklingMode TricklingMode
        {
            get { return round.currentLevel.tricklingConfig.tricklingMode; }
            set { round.currentLevel.tricklingConfig.tricklingMode = value; }
        }

        public static Direction Reverse(Direction dir) {
            switch(dir) {
                case Direction.Down: return Direction.Up;
                case Direction.Up: return Direction.Down;
                case Direction.Right: return Direction.Left;
                case Direction.Left: return Direction.Right;
                // Any value other than the four cardinal directions, such as None, logs a warning
                // and falls back to Up.
                default:
                    Log.Warning("Cannot reverse invalid direction " + dir);
                    return Direction.Up;
            }
        }

        /// <summary>
        /// Only same-column or same-row moves get a real direction, with y growing upward: from
        /// (2,5) to (2,3) is Down, and a diagonal or zero move such as (1,1) to (2,2) falls back to
        /// Down.
        /// </summary>
        [Default(Direction.Down)]
        public Direction OnComputeDirection(IntVector2 from, IntVector2 to) {
            var direction = Direction.None;
            if(from.x == to.x && from.y > to.y) {
                direction = Direction.Down;
            }
            else if(from.x == to.x && from.y < to.y) {
                direction = Direction.Up;
            }
            else if(from.x < to.x && from.y == to.y) {
                direction = Direction.Right;
            }
            else if(from.x > to.x && from.y == to.y) {
                direction = Direction.Left;
            }
            if(direction == Direction.None) {
                direction = Direction.Down;
            }
            return direction;
        }

        public void OnLastHurrahRound(Entity[] superGems) {
            // Acts only in swipeDirection mode with at least one super gem, so Random() is never
            // called on an empty array.
            if (TricklingMode == TricklingMode.swipeDirection && superGems.Length > 0) {
                var position = superGems.Random().gridPosition;
                var dir = (Direction)(ViewRandom.Range(1, 5));
                events.ConfirmDirection(position, dir);
            }
        }

        public void OnLevelEditorRotateEntity(IntVector2 gridPosition) {
            foreach (Entity entity in grid.GetEntitiesAtPosition(gridPosition)) {
                // Rotation cycles Down to Left to Up to Right and back to Down; Right and any
                // other value land on Down through the default branch.
                if (entity.IsSpawner()) {
                    switch(entity.spawning.direction) {
                        case Direction.Down:
                            entity.spawning.direction = Direction.Left;
                            break;
                        case Direction.Up:
                            entity.spawning.direction = Direction.Right;
                            break;
                        case Direction.Left:
                            entity.spawning.direction = Direction.Up;
                            break;
                        default:
                            entity.spawning.direction = Direction.Down;
                            break;
                    }
                    // The configuration string is rebuilt from the sprite index plus the new
                    // direction's text so it matches the rotated direction, and the view is turned
                    // only when one exists.
                    entity.configuration = entity.spriteIndex + Spawner.DirectionToString(entity.spawning.direction);
                    if (entity.view != null) {
                        spawner.RotateViewFromDirection(entity, entity.view);
                    }
                }
            }
        }

        public void OnLevelEditorExtendAdditionalConfigView(
            LevelEditorAdditionalConfigView configView, UnityEngine.UI.VerticalLayoutGroup layout) {
            if (round.IsLevelConfigLoaded()) {
                var choices = System.Enum.GetNames(typeof(TricklingMode));
                // Sorting first makes the dropdown index, the IndexOf lookup and the listener's
                // choices[value] all refer to the same sorted order rather than enum declaration
                // order.
                System.Array.Sort(choices);
                var additionalConfig = configView.CreateDropdown(layout.gameObject, choices);
                additionalConfig.value = System.Array.IndexOf(choices, TricklingMode.ToString());
                additionalConfig.onValueChanged.AddListener(
                    (int value) => {
                        TricklingMode = EnumUtil.Parse(choices[value], TricklingMode.resolveSpawner);
                    }
                );
            }
        }
    }
}
