/*
 * Name constants for the XBombGem feature: type, level definition code, asset and objective.
 */
namespace PuzzleCore
{
    public static class XBombGemExtensions
    {
        public const string TYPE = "XBombGem";
        public const string DEFINITION = "X";
        public const string ASSET_NAME = TYPE;
        public const string OBJECTIVE_TYPE = TYPE;
    }
}
