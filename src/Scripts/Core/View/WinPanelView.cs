namespace PuzzleCore
{
    /// <summary>The panel shown when a level is won in the core-only game flow.</summary>
    public class WinPanelView : View
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }
    }
}
