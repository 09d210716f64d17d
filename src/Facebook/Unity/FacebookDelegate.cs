/*
 * Generic result callback; the in modifier lets a handler written for IResult stand in for any
 * derived result type.
 */
namespace Facebook.Unity
{
    public delegate void FacebookDelegate<in T>(T result) where T : IResult;
}
