/*
 * Share result interface adding a post id string to IResult.
 */
namespace Facebook.Unity
{
    public interface IShareResult : IResult
    {
        string PostId { get; }
    }
}
