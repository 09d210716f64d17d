/*
 * A serializable list of level comments, each pairing a level id with its comment text.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    [System.Serializable]
    public class LevelCommentList
    {
        public List<LevelComment> levels = new List<LevelComment>();
    }

    [System.Serializable]
    public class LevelComment
    {
        public string id;
        public string comment;
    }
}
