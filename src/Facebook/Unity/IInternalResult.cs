/*
 * Result interface adding a callback id string; internal keeps it inside this assembly.
 */
namespace Facebook.Unity
{
    internal interface IInternalResult : IResult
    {
        string CallbackId { get; }
    }
}
