/*
 * Lists the five HTTP verbs a request can be sent with.
 */
namespace CI.HttpClient
{
    public enum HttpAction
    {
        Delete,
        Get,
        Patch,
        Post,
        Put
    }
}
