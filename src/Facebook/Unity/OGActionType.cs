/*
 * Action types SEND, ASKFOR and TURN; SEND is the default zero value.
 */
namespace Facebook.Unity
{
    public enum OGActionType
    {
        SEND,
        ASKFOR,
        TURN
    }
}
