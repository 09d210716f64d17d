/*
 * Result interface adding a group id string to the IResult members.
 */
namespace Facebook.Unity
{
    public interface IGroupCreateResult : IResult
    {
        string GroupId { get; }
    }
}
