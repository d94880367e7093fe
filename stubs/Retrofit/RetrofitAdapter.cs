// Stands in for the Retrofit library's adapter (Retrofit.RetrofitAdapter with its Builder): it
// implements an API interface at run time, builds each call's HTTP request from the interface's
// attributes, sends it and hands the converted answer to the subscriber on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Retrofit.HttpImpl;
using Retrofit.Methods;
using Retrofit.Parameters;
using UnityEngine;

namespace Retrofit
{
    public class RetrofitAdapter : MonoBehaviour
    {
        private string endpoint;
        private UnityWebRequestImpl client;
        private Retrofit.Converter.Converter converter;

        public class Builder
        {
            private string endpoint;
            private UnityWebRequestImpl client;
            private Retrofit.Converter.Converter converter;

            /// <summary>
            /// The base URL; each method's path is appended to it as it is, so it ends with '/'.
            /// </summary>
            public Builder SetEndpoint(string endpoint)
            {
                this.endpoint = endpoint;
                return this;
            }

            public Builder SetClient(UnityWebRequestImpl client)
            {
                this.client = client;
                return this;
            }

            public Builder SetConverter(Retrofit.Converter.Converter converter)
            {
                this.converter = converter;
                return this;
            }

            /// <summary>
            /// Creates a GameObject that carries the new adapter.
            /// </summary>
            public RetrofitAdapter Build()
            {
                RetrofitAdapter adapter = new GameObject("RetrofitAdapter").AddComponent<RetrofitAdapter>();
                adapter.endpoint = endpoint;
                adapter.client = client;
                adapter.converter = converter;
                return adapter;
            }
        }

        /// <summary>
        /// Implements the API interface T. The service keeps the adapter's settings, so its calls
        /// still run after the adapter's GameObject is destroyed.
        /// </summary>
        public T Create<T>()
        {
            T service = DispatchProxy.Create<T, Service>();
            Service proxy = (Service)(object)service;
            proxy.endpoint = endpoint;
            proxy.client = client;
            proxy.converter = converter;
            return service;
        }

        /// <summary>
        /// Every interface method returns UniRx.IObservable of its answer type; a call returns a
        /// Call of that type, which sends the request once per subscription.
        /// </summary>
        internal class Service : DispatchProxy
        {
            internal string endpoint;
            internal UnityWebRequestImpl client;
            internal Retrofit.Converter.Converter converter;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                Type callType = typeof(Call<>).MakeGenericType(method.ReturnType.GetGenericArguments()[0]);
                return Activator.CreateInstance(callType, this, method, args);
            }

            /// <summary>
            /// Path parameters replace {name} in the path, query parameters form the query string,
            /// header parameters become headers; a [Body] argument goes through ToBody as
            /// application/json; a [Multipart] method sends multipart/form-data with each [Field]
            /// through ToBody as a text field and each [Part] as a file part named after its parameter.
            /// </summary>
            internal HttpRequestMessage BuildRequest(MethodInfo method, object[] args)
            {
                RequestAttribute verb = method.GetCustomAttribute<RequestAttribute>();
                string path = verb.path;
                List<string> query = new List<string>();
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(verb.method), (string)null);
                MultipartFormDataContent form = method.IsDefined(typeof(MultipartAttribute)) ? new MultipartFormDataContent() : null;
                request.Content = form;

                ParameterInfo[] parameters = method.GetParameters();
                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].GetCustomAttributes().First())
                    {
                        case PathAttribute p:
                            path = path.Replace("{" + p.name + "}", Uri.EscapeDataString(Convert.ToString(args[i])));
                            break;
                        case QueryAttribute q:
                            query.Add(q.name + "=" + Uri.EscapeDataString(Convert.ToString(args[i])));
                            break;
                        case Retrofit.Parameters.HeaderAttribute h:
                            request.Headers.TryAddWithoutValidation(h.name, Convert.ToString(args[i]));
                            break;
                        case BodyAttribute _:
                            request.Content = new StringContent(converter.ToBody(args[i]), Encoding.UTF8, "application/json");
                            break;
                        case FieldAttribute f:
                            form.Add(new StringContent(converter.ToBody(args[i]), Encoding.UTF8), f.name);
                            break;
                        case PartAttribute _:
                            FileInfo file = ((MultipartBody)args[i]).file;
                            ByteArrayContent part = new ByteArrayContent(File.ReadAllBytes(file.FullName));
                            part.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                            form.Add(part, parameters[i].Name, file.Name);
                            break;
                    }
                }

                request.RequestUri = new Uri(endpoint + path + (query.Count > 0 ? "?" + string.Join("&", query) : ""));
                return request;
            }
        }

        /// <summary>
        /// One interface call. Each subscription sends the request on a background thread; on the
        /// main thread a 2xx answer's body text goes through FromBody to OnNext and OnCompleted, any
        /// other answer raises the app's HttpResponseException(code, body text) through OnError.
        /// </summary>
        internal class Call<T> : UniRx.IObservable<T>
        {
            private readonly Service service;
            private readonly MethodInfo method;
            private readonly object[] args;

            public Call(Service service, MethodInfo method, object[] args)
            {
                this.service = service;
                this.method = method;
                this.args = args;
            }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                Subscription subscription = new Subscription();
                HttpRequestMessage request;
                try
                {
                    request = service.BuildRequest(method, args);
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                    return subscription;
                }
                Task.Run(() => service.client.Send(request)).ContinueWith(task => PlayerLoop.Post(() =>
                {
                    if (!subscription.disposed)
                    {
                        Deliver(task, observer);
                    }
                }));
                return subscription;
            }

            private void Deliver(Task<(long code, string body)> task, IObserver<T> observer)
            {
                if (task.IsFaulted)
                {
                    observer.OnError(task.Exception.InnerException);
                    return;
                }
                (long code, string body) = task.Result;
                if (code < 200 || code > 299)
                {
                    observer.OnError(HttpResponseException(code, body));
                    return;
                }
                T value;
                try
                {
                    value = service.converter.FromBody<T>(body);
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                    return;
                }
                observer.OnNext(value);
                observer.OnCompleted();
            }

            /// <summary>
            /// HttpResponseException is an app class, so it is found by name in the loaded assemblies.
            /// </summary>
            private static Exception HttpResponseException(long code, string body)
            {
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("HttpResponseException")).First(t => t != null);
                return (Exception)Activator.CreateInstance(type, code, body);
            }
        }

        /// <summary>
        /// Disposing it stops the delivery of an answer that has not arrived yet.
        /// </summary>
        private class Subscription : IDisposable
        {
            internal volatile bool disposed;

            public void Dispose()
            {
                disposed = true;
            }
        }
    }
}
