/*
 * HTTP verbs limited to GET, POST and DELETE; GET is the default zero value.
 */
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}
