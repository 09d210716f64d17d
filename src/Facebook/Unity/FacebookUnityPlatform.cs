/*
 * Target platforms, with Unknown first, so it is the default zero value.
 */
namespace Facebook.Unity
{
    public enum FacebookUnityPlatform
    {
        Unknown,
        Android,
        IOS,
        WebGL,
        WebPlayer
    }
}
