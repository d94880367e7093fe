/*
 * Chooses whether a response is read whole or consumed as a stream.
 */
namespace CI.HttpClient
{
    public enum HttpCompletionOption
    {
        AllResponseContent,
        StreamResponseContent
    }
}
