/*
 * Frame-rate figures for tracking, minimum and average, held as whole numbers.
 */
namespace PuzzleCore
{
    public struct FpsTrackingData
    {
        public int min;
        public int avg;
    }
}
