/*
 * Identifies rainbow gems by type and holds a rainbow hitable setting.
 */
namespace PuzzleCore {
    public static partial class RainbowExtensions {
        public static bool IsRainbowGem(this Entity e) {
            return e != null && e.type == "Rainbow";
        }
    }

    public class RainbowConfig {
        public bool hitable;
    }
}
