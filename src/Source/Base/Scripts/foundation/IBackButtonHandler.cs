/*
 * BackButtonHandler calls OnBackButton on the handler at the top of its stack.
 */
namespace alsanor.spiritbubbles.foundation
{
    public interface IBackButtonHandler
    {
        void OnBackButton();
    }
}
