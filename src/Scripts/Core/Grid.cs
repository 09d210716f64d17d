/*
 * Holds the board as four parallel 2D entity arrays indexed [x, y], one per layer: 0 fields, 1
 * items, 2 covers and 3 flying. Initialize allocates the arrays for a size and then calls Update.
 * Update rebuilds the arrays from the injected pool, placing each entity at its move target on its
 * own layer, so the grid is a lookup index derived from the pool. The plain getters and setters
 * index the arrays directly, while the IfValid variants return null for positions outside the
 * board. Queries by type or predicate scan one layer column by column.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore {
    public class Grid : Model {

        [Inject]
        Pool pool;

        public static readonly IntVector2 maxSize = new IntVector2(16, 16);
        public const int layerCount = 4;

        public IntVector2 size;
        /// <summary>
        /// Set only by the params constructor.
        /// </summary>
        public IntBound bounds;

        /// <summary>
        /// Four orthogonal unit offsets, in the order +x, +y, -x, -y.
        /// </summary>
        public readonly IntVector2[] allDirections = {
            new IntVector2(1, 0), new IntVector2(0, 1), new IntVector2(-1, 0), new IntVector2(0, -1)
        };

        /// <summary>
        /// Each layer stays null until Initialize or the params constructor supplies it.
        /// </summary>
        public Entity[][,] entities = new Entity[layerCount][,];

        /// <summary>
        /// Half of the item layer's size rounded to an int: 8 cells give 4, and 9 cells also give
        /// 4, because Mathf.RoundToInt sends 4.5 to the even integer.
        /// </summary>
        public IntVector2 center { get { return new IntVector2(Mathf.RoundToInt(0.5f * items.GetLength(0)), Mathf.RoundToInt(0.5f * items.GetLength(1))); } }

        public Vector3 centerPosition { get { return new Vector3(0.5f * items.GetLength(0), 0.5f * items.GetLength(1), 0); } }

        public Entity[,] fields { get { return entities[0]; } }

        public Entity[,] items { get { return entities[1]; } }

        public Entity[,] covers { get { return entities[2]; } }

        public Grid() {
        }

        /// <summary>
        /// The size comes from the first layer, so all layers are expected to share it; a 9 by 10
        /// layer gives bounds from (0,0) to (8,9). The arrays are kept as given, not copied.
        /// </summary>
        public Grid(params Entity[][,] entities) {
            size = new IntVector2(entities[0].GetLength(0), entities[0].GetLength(1));
            bounds = new IntBound {min = new IntVector2(0, 0), max = new IntVector2(size.x - 1, size.y - 1)};
            this.entities = entities;
        }

        public Entity GetEntity(int layer, IntVector2 pos) {
            return entities[layer][pos.x, pos.y];
        }

        public Entity GetEntity(Layer layer, IntVector2 pos) {
            return entities[(int) layer][pos.x, pos.y];
        }

        public Entity GetField(IntVector2 pos) {
            return entities[0][pos.x, pos.y];
        }

        public Entity GetField(int x, int y) {
            return entities[0][x, y];
        }

        public Entity GetItem(IntVector2 pos) {
            return entities[1][pos.x, pos.y];
        }

        public Entity GetItem(int x, int y) {
            return entities[1][x, y];
        }

        public Entity GetCover(IntVector2 pos) {
            return entities[2][pos.x, pos.y];
        }

        public Entity GetCover(int x, int y) {
            return entities[2][x, y];
        }

        public Entity GetFlying(IntVector2 pos) {
            return entities[3][pos.x, pos.y];
        }

        public Entity GetFlying(int x, int y) {
            return entities[3][x, y];
        }

        public void SetEntity(int layer, IntVector2 pos, Entity e) {
            entities[layer][pos.x, pos.y] = e;
        }

        public void SetEntity(Layer layer, IntVector2 pos, Entity e) {
            entities[(int) layer][pos.x, pos.y] = e;
        }

        public void SetField(IntVector2 pos, Entity e) {
            entities[0][pos.x, pos.y] = e;
        }

        public void SetField(int x, int y, Entity e) {
            entities[0][x, y] = e;
        }

        public void SetItem(IntVector2 pos, Entity e) {
            entities[1][pos.x, pos.y] = e;
        }

        public void SetItem(int x, int y, Entity e) {
            entities[1][x, y] = e;
        }

        public void SetCover(IntVector2 pos, Entity e) {
            entities[2][pos.x, pos.y] = e;
        }

        public void SetCover(int x, int y, Entity e) {
            entities[2][x, y] = e;
        }

        public void SetFlying(IntVector2 pos, Entity e) {
            entities[3][pos.x, pos.y] = e;
        }

        public void SetFlying(int x, int y, Entity e) {
            entities[3][x, y] = e;
        }

        public Entity[,] GetEntitiesForLayer(Layer layer) {
            return entities[(int) layer];
        }

        /// <summary>
        /// Leaves unallocated layers and zero size, so IsValidPosition rejects every position until
        /// Initialize runs again.
        /// </summary>
        public void Clear() {
            entities = new Entity[layerCount][,];
            size = IntVector2.zero;
        }

        /// <summary>
        /// Writes only the new layer's cell at move.target; the cell on the old layer keeps its
        /// value until the next Update.
        /// </summary>
        public void SetEntityLayer(Entity subject, Layer layer) {
            subject.layer = layer;
            SetEntity(layer, subject.move.target, subject);
        }

        /// <summary>
        /// Yields nothing for off-board positions, skips empty cells and goes from field up to
        /// flying.
        /// </summary>
        public IEnumerable<Entity> GetEntitiesAtPosition(IntVector2 pos) {
            if (IsValidPosition(pos))
                for (var layer = 0; layer < layerCount; layer++) {
                    var entity = entities[layer][pos.x, pos.y];
                    if (entity != null)
                        yield return entity;
                }
        }

        /// <summary>
        /// Yields one value per layer, nulls included, and expects the position to be on the board.
        /// </summary>
        public IEnumerable<Entity> GetEntitiesAtPosition(int x, int y) {
            for (var layer = 0; layer < layerCount; layer++)
                yield return entities[layer][x, y];
        }

        public Entity GetEntityIfValid(int layer, IntVector2 pos) {
            return IsValidPosition(pos) ? entities[layer][pos.x, pos.y] : null;
        }

        public Entity GetFieldIfValid(IntVector2 pos) {
            return GetEntityIfValid(0, pos);
        }

        public Entity GetItemIfValid(IntVector2 pos) {
            return GetEntityIfValid(1, pos);
        }

        public Entity GetCoverIfValid(IntVector2 pos) {
            return GetEntityIfValid(2, pos);
        }

        /// <summary>
        /// Checks field, then item, then cover; the flying layer is not consulted.
        /// </summary>
        public Entity GetLowestEntityIfValid(IntVector2 pos) {
            return IsValidPosition(pos) ? entities[0][pos.x, pos.y] ?? (entities[1][pos.x, pos.y] ?? entities[2][pos.x, pos.y]) : null;
        }

        public Entity GetHighestEntityIfValid(IntVector2 pos) {
            return IsValidPosition(pos) ? entities[2][pos.x, pos.y] ?? (entities[1][pos.x, pos.y] ?? entities[0][pos.x, pos.y]) : null;
        }

        /// <summary>
        /// The predicate also receives empty cells as null, so it must accept null. It returns the
        /// first entity that passes, checking cover, then item, then field.
        /// </summary>
        public Entity GetHighestEntityIfValid(IntVector2 pos, Func<Entity, bool> isValidEntity) {
            if (IsValidPosition(pos)) {
                var entity = entities[2][pos.x, pos.y];
                if (isValidEntity(entity))
                    return entity;
                entity = entities[1][pos.x, pos.y];
                if (isValidEntity(entity))
                    return entity;
                entity = entities[0][pos.x, pos.y];
                if (isValidEntity(entity))
                    return entity;
            }
            return null;
        }

        public Entity GetItem(Vector2 pos) {
            var ivPos = IntVector2.zero;
            return IsValidPosition(pos, ref ivPos) ? entities[1][ivPos.x, ivPos.y] : null;
        }

        /// <summary>
        /// Rounds each coordinate to the nearest int before checking, so (2.6, -0.4) becomes (3, 0)
        /// and is valid when the board is at least 4 wide.
        /// </summary>
        public bool IsValidPosition(Vector2 pos, ref IntVector2 gridPosition) {
            var x = Mathf.RoundToInt(pos.x);
            var y = Mathf.RoundToInt(pos.y);
            gridPosition = new IntVector2(x, y);
            return IsValidPosition(gridPosition);
        }

        public bool IsValidPosition(IntVector2 pos) {
            return pos.x >= 0 && pos.x < size.x && (pos.y >= 0 && pos.y < size.y);
        }


        public bool IsValidPositionOnVisibleBoard(IntVector2 pos) {
            var invisible = size.NewWithDeltaY(-1);
            return pos.x >= 0 && pos.x < invisible.x && (pos.y >= 0 && pos.y < invisible.y);
        }

        /// <summary>
        /// Allocates fresh arrays and then runs Update, so the pool must already be injected.
        /// </summary>
        public void Initialize(IntVector2 size) {
            this.size = new IntVector2(size.x, size.y);
            for (var l = 0; l < layerCount; l++) {
                var es = new Entity[this.size.x, this.size.y];
                entities[l] = es;
            }

            Update();
        }

        public IEnumerable<Entity> GetEntitiesOfType(string entityType, Layer layer) {
            return GetEntities(e => e.type == entityType, layer);
        }

        /// <summary>
        /// Counts directly over one layer without building an enumerator.
        /// </summary>
        public int CountEntitiesOfType(string entityType, Layer layer) {
            var count = 0;
            var es = entities[(int) layer];
            for (var x = 0; x < size.x; x++) {
                for (var y = 0; y < size.y; y++) {
                    var entity = es[x, y];
                    if (entity != null && entity.type == entityType)
                        count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Nothing runs until enumeration starts, and then it reads the layer array current at that
        /// moment.
        /// </summary>
        public IEnumerable<Entity> GetEntities(Predicate<Entity> predicate, Layer layer) {
            var entitiesOnLayer = entities[(int) layer];
            for (var x = 0; x < size.x; x++) {
                for (var y = 0; y < size.y; y++) {
                    var e = entitiesOnLayer[x, y];
                    if (e != null && predicate(e))
                        yield return e;
                }
            }
        }

        /// <summary>
        /// Entities whose target lies off the board are left out. When two entities share a layer
        /// and a target, the one later in pool.entities overwrites the earlier one.
        /// </summary>
        public void Update() {
            for (var l = 0; l < layerCount; l++)
                for (var y = 0; y < size.y; y++)
                    for (var x = 0; x < size.x; x++)
                        entities[l][x, y] = null;

            foreach (var entity in pool.entities) {
                var pos = entity.move.target;
                if (IsValidPosition(pos))
                    entities[(int) entity.layer][pos.x, pos.y] = entity;
            }
        }
    }
}
