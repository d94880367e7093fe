/*
 * Describes request content through its headers, length and content type, and two ways to read it,
 * as a byte array or a stream. ContentReadAction has a member for each read method, plus Multi.
 */
using System.Collections.Generic;
using System.IO;
namespace CI.HttpClient
{
    public enum ContentReadAction
    {
        Multi,
        ByteArray,
        Stream
    }

    public interface IHttpContent
    {
        #region Properties

        ContentReadAction ContentReadAction { get; }

        IDictionary<string, string> Headers { get; }

        #endregion

        #region Methods

        long GetContentLength();
        string GetContentType();
        byte[] ReadAsByteArray();
        Stream ReadAsStream();

        #endregion
    }
}
