/*
 * Describes one level goal by type and optional color, with a target amount and a free-form config
 * object. The config survives JsonUtility round trips because the serialization callbacks store it
 * as a type name plus JSON. Progress is kept in non-serialized counters, one actual and one
 * visual. The icon comes first from a sprite named after the objective, then from an entity view
 * or prefab, and is cached once found.
 */
using System;
using UnityEngine;

namespace PuzzleCore {
    [Serializable]
    public class Objective : IEquatable<Objective>, ISerializationCallbackReceiver {
        public string type;
        public int targetAmount;
        public bool autoAmount;
        public EntityColor color = EntityColor.None;
        public string configString;
        public object config;
        public string configType;
        [NonSerialized]
        public int currentAmount;
        [NonSerialized]
        public int currentAmountVisual;
        [NonSerialized]
        Sprite sprite;

        public Objective() {
        }

        /// <summary>
        /// Copies only the serialized settings: progress counters and the cached sprite start
        /// fresh, and config is shared by reference.
        /// </summary>
        public Objective(Objective source) {
            type = source.type;
            targetAmount = source.targetAmount;
            autoAmount = source.autoAmount;
            color = source.color;
            config = source.config;
            configString = source.configString;
            configType = source.configType;
        }

        public bool IsCompleted { get { return currentAmount >= targetAmount; } }

        /// <summary>
        /// Goes negative once currentAmount passes targetAmount.
        /// </summary>
        public int NeededAmountActual { get { return targetAmount - currentAmount; } }

        public int NeededAmountVisual { get { return targetAmount - currentAmountVisual; } }

        /// <summary>
        /// A null result is not cached, so a failed lookup is tried again on the next call.
        /// </summary>
        public Sprite GetSprite(Entity e = null) {
            return sprite ??
                   (sprite =
                       FetchSpriteFromObjective() ?? (FetchSpriteFromEntity(e)));
        }

        public Sprite FetchSpriteFromObjective() {
            var proxy = ProxyForObjectiveSprite(this);
            return AssetLoader.Load<Sprite>(proxy);
        }

        public Sprite FetchSpriteFromEntity(Entity entity) {
            var proxy = ProxyForObjectiveEntityTypeGameObject(this);
            // A live view on the given entity is preferred over loading the prefab named after the
            // objective's type.
            var view = entity != null && entity.view != null ? entity.view.gameObject : AssetLoader.Load<GameObject>(proxy);
            if (view != null) {
                var spriteView = view.GetComponentInChildren<SpriteView>();
                if (spriteView != null) {
                    var currentSprite = spriteView.GetCurrentSprite();
                    if (currentSprite == null) {
                        // With no current sprite, a hitpoint view with an entity picks by
                        // hitpoints; every other case picks by the color's enum value.
                        var value = spriteView is IHitpointsView && entity != null ? entity.hitpoints : (int) color;
                        return spriteView.GetSprite(value);
                    }
                    return currentSprite;
                }
            }

            return null;
        }

        public static AssetProxy<Sprite> ProxyForObjectiveSprite(Objective objective) {
            // The path is the ToString form with spaces turned into underscores; when color is
            // None it is the type alone.
            return AssetLoader.LoadLater<Sprite>("Objective/" + objective.ToString().Replace(" ", "_"), ".png");
        }

        public static AssetProxy<GameObject> ProxyForObjectiveEntityTypeGameObject(Objective objective) {
            return AssetLoader.LoadLater<GameObject>("Entities/" + objective.type, ".prefab");
        }

        public override string ToString() {
            return ToString(" ");
        }

        public string ToString(string separator) {
            if (color == EntityColor.None)
                return type;
            return "" + color + separator + type;
        }

        /// <summary>
        /// Identity is type plus color only, so amounts and config are ignored; GetHashCode uses
        /// the same two fields.
        /// </summary>
        public bool Equals(Objective other) {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(type, other.type) && color == other.color;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Objective)obj);
        }

        public override int GetHashCode() {
            unchecked {
                return ((type != null ? type.GetHashCode() : 0) * 397) ^ (int)color;
            }
        }

        public void OnBeforeSerialize() {
            if (config != null) {
                configType = config.GetType().FullName;
                configString = JsonUtility.ToJson(config);
            }
        }

        public void OnAfterDeserialize() {
            if (!string.IsNullOrEmpty(configType)) {
                // Looks the type up only in the assembly that holds Objective.
                var type = GetType().Assembly.GetType(configType);
                config = JsonUtility.FromJson(configString, type);
            }
        }
    }
}
