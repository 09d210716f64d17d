/*
 * A user action type with one value, Ok, usable as ModalSceneRoot's TUserAction.
 */
namespace alsanor.spiritbubbles.foundation
{
    public enum DefaultModalUserAction
    {
        Ok
    }
}
