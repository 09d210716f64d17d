/*
 * Login result interface adding an AccessToken to the IResult members.
 */
namespace Facebook.Unity
{
    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }
}
