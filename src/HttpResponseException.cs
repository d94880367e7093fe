/*
 * Exception carrying an HTTP status code, which RefreshToken tests for so it can log the code;
 * every constructor sets ResponseCode.
 */
using System;

public class HttpResponseException : Exception
{
    public readonly long ResponseCode;

    public HttpResponseException(long responseCode) : base()
    {
        ResponseCode = responseCode;
    }

    public HttpResponseException(long responseCode, string msg) : base(msg)
    {
        ResponseCode = responseCode;
    }

    public HttpResponseException(long responseCode, Exception exception) : base("", exception)
    {
        ResponseCode = responseCode;
    }
}
