/*
 * Tracking counters for color replacers: created, triggered, and one combo count per kind of gem
 * combined.
 */
namespace PuzzleCore
{
    public struct ColorReplacerTrackingData
    {
        public int created;
        public int triggered;
        public int comboOrg;
        public int comboLineGem;
        public int comboBombGem;
        public int comboXBombGem;
        public int comboRainbow;
        public int comboColorReplacer;
    }
}
