/*
 * Holds three public string constants: the one-letter DEFINITION code "r", and ASSET_NAME and
 * OBJECTIVE_TYPE, both "Rainbow".
 */
namespace PuzzleCore {
    public static partial class RainbowExtensions {
        public const string DEFINITION = "r";
        public const string ASSET_NAME = "Rainbow";
        public const string OBJECTIVE_TYPE = "Rainbow";
    }
}
