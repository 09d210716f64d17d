/*
 * Callback that receives a single boolean, isUnityShown.
 */
namespace Facebook.Unity
{
    public delegate void HideUnityDelegate(bool isUnityShown);
}
