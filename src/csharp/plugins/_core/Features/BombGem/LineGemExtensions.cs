/*
 * Holds one public string constant, OBJECTIVE_TYPE, whose value is "LineGem".
 */
namespace PuzzleCore {
    public static class LineGemExtensions {
        public const string OBJECTIVE_TYPE = "LineGem";
    }
}
