/*
 * Dialog modes with AUTOMATIC first, so it is the default zero value.
 */
namespace Facebook.Unity
{
    public enum ShareDialogMode
    {
        AUTOMATIC,
        NATIVE,
        WEB,
        FEED
    }
}
