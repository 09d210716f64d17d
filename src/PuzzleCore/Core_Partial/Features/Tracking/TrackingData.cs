/*
 * Plain container of counters for tracking: frame-rate figures, per-gem-type statistics, and
 * cascade and reshuffle counts; it holds data and has no behavior.
 */
namespace PuzzleCore
{
    public class TrackingData
    {
        public FpsTrackingData fps;
        public ObjectiveRemoverTrackingData org;
        public BombGemTrackingData bombGem;
        public LineGem lineGem;
        public Rainbow rainbow;
        public SuperGemCombosTrackingData combos;
        public XBombGemTrackingData xBombGem;
        public ColorReplacerTrackingData colorReplacer;

        public int cascades;
        public int reshuffles;

        public struct LineGem
        {
            public int created;
            public int triggered;
        }
        /// <summary>
        /// Counts creations and triggers, plus one combo counter for each partner kind, including
        /// another Rainbow.
        /// </summary>
        public struct Rainbow
        {
            public int created;
            public int triggered;
            public int comboOrg;
            public int comboLineGem;
            public int comboBombGem;
            public int comboXBombGem;
            public int comboRainbow;
        }
    }
}
