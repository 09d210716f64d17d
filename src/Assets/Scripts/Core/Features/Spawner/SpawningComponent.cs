/*
 * Runtime spawner data (set id, direction, pending queue), plus a serializable mapping from
 * spawning id to sprite and effect indices.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
	public class SpawningComponent
	{
		public int id;
		public List<Entity> queue = new List<Entity>();
		public Direction direction;
		public bool spawnOnlyFromQueue;
		public float spawnTime;
		
		/// <summary>
		/// True unless the spawner may spawn only from its queue and the queue is empty.
		/// </summary>
		public bool canSpawn { get { return !spawnOnlyFromQueue || queue.Count > 0; } }
	}

	[System.Serializable]
	public class SpawnerVisual
	{
		public int spawningId;
		public int spawnerVisualIndex;
		public int spawnerEffectIndex;
	}
}
