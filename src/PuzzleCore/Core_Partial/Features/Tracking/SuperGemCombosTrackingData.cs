/*
 * One counter for each unordered pair drawn from org, line gem, bomb gem and x-bomb gem: ten
 * pairs, each counted once.
 */
namespace PuzzleCore
{
    public struct SuperGemCombosTrackingData
    {
        public int orgOrg;
        public int orgLineGem;
        public int orgBombGem;
        public int orgXBombGem;
        public int lineGemLineGem;
        public int lineGemBombGem;
        public int lineGemXBombGem;
        public int bombGemBombGem;
        public int bombGemXBombGem;
        public int xBombGemXBombGem;
    }
}
