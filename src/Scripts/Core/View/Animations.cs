namespace PuzzleCore
{
    /// <summary>Names of the animation clips the core plays on entity views.</summary>
    public static class Animations
    {
        public const string Hint = "hint";
        public const string SwapBlocked = "swap_blocked";
    }
}
