/*
 * Serializable list of level ids with active flags. newId, json, level and currentlyEditing are
 * runtime-only fields that serialization skips.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
	[System.Serializable]
	public class LevelId {
		public string		id;
		public bool			active;
		[System.NonSerialized]
		public string		newId;
		[System.NonSerialized]
		public string		json;
		[System.NonSerialized]
		public Level		level;
	}

	[System.Serializable]
	public class Levels {
		public List<LevelId> list = new List<LevelId>();
		[System.NonSerialized]
		public string currentlyEditing;

		/// <summary>
		/// Indexes straight into list, so an index out of range throws.
		/// </summary>
		public LevelId this[int index] {
			get { return list[index]; }
			set { list[index] = value; }
		}

		public		int		Count { get { return list.Count; } }
	}
}
