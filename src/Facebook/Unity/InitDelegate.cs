/*
 * Parameterless callback that receives no result, unlike FacebookDelegate.
 */
namespace Facebook.Unity
{
    public delegate void InitDelegate();
}
