// Stands in for UniRx's ObservableWWW.GetAndGetBytes: a real HTTP GET (HttpClient) per subscription,
// with progress, results and errors delivered on the main thread through the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using UnityEngine;

namespace UniRx
{
    /// <summary>The request failed: StatusCode is the HTTP status, or 0 when no answer came.</summary>
    public class WWWErrorException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public WWWErrorException(HttpStatusCode statusCode, string message, Exception inner = null) : base(message, inner)
        {
            StatusCode = statusCode;
        }
    }

    public static class ObservableWWW
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>Downloads the body; Dispose cancels the download.</summary>
        public static IObservable<byte[]> GetAndGetBytes(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null)
        {
            return new AnonymousObservable<byte[]>(observer =>
            {
                var cancel = new CancellationTokenSource();
                _ = Download(url, headers, progress, observer, cancel.Token);
                return new Disposable(cancel.Cancel);
            });
        }

        private static async System.Threading.Tasks.Task Download(string url, Dictionary<string, string> headers, IProgress<float> progress,
            IObserver<byte[]> observer, CancellationToken token)
        {
            byte[] body;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                if (!response.IsSuccessStatusCode)
                {
                    throw new WWWErrorException(response.StatusCode, (int)response.StatusCode + " " + response.ReasonPhrase);
                }
                long? length = response.Content.Headers.ContentLength;
                using Stream stream = await response.Content.ReadAsStreamAsync(token);
                var data = new MemoryStream();
                var buffer = new byte[81920];
                int read;
                while ((read = await stream.ReadAsync(buffer, token)) > 0)
                {
                    data.Write(buffer, 0, read);
                    // Here progress is reported after each buffer read, and only when the response
                    // gives a Content-Length. UniRx's version reports the request's progress once
                    // per frame while the download runs.
                    if (progress != null && length > 0)
                    {
                        float p = (float)data.Length / length.Value;
                        PlayerLoop.Post(() => progress.Report(p));
                    }
                }
                body = data.ToArray();
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return;
            }
            catch (WWWErrorException e)
            {
                PlayerLoop.Post(() => observer.OnError(e));
                return;
            }
            catch (Exception e)
            {
                PlayerLoop.Post(() => observer.OnError(new WWWErrorException(0, e.Message, e)));
                return;
            }
            PlayerLoop.Post(() =>
            {
                progress?.Report(1);
                observer.OnNext(body);
                observer.OnCompleted();
            });
        }
    }
}
