/*
 * Keeps a record of board effects spawned by name, each with its position, colour and spawn time.
 * Records are emptied on Start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>Spawns the board effect named <see cref="effect"/>; the effects alive are kept with their start time.</summary>
    public class EffectSpawner : MonoBehaviour
    {
        public struct SpawnedEffect
        {
            public Vector3 position;
            public Color32 color;
            public float time;
        }

        public string effect;
        public float lifetime = 1f;
        public readonly List<SpawnedEffect> spawned = new List<SpawnedEffect>();

        protected virtual void Start()
        {
            spawned.Clear();
        }

        public virtual void AddEffectAtPos(Vector3 position, Color32 color)
        {
            // Old records are pruned only when a new effect is added: with lifetime 1, an effect
            // added at time 5 is dropped by the first add after time 6.
            spawned.RemoveAll(e => Engine.time > e.time + lifetime);
            spawned.Add(new SpawnedEffect { position = position, color = color, time = Engine.time });
        }
    }
}
