// Stands in for the Retrofit library's method attributes (namespace Retrofit.Methods): the HTTP
// method and the path, relative to the adapter's endpoint, of an API interface method.
using System;

namespace Retrofit.Methods
{
    /// <summary>
    /// The HTTP method and the relative path that the adapter sends an interface method's request to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public abstract class RequestAttribute : Attribute
    {
        internal readonly string method;
        internal readonly string path;

        protected RequestAttribute(string method, string path)
        {
            this.method = method;
            this.path = path;
        }
    }

    public class GetAttribute : RequestAttribute
    {
        public GetAttribute(string path) : base("GET", path)
        {
        }
    }

    public class PostAttribute : RequestAttribute
    {
        public PostAttribute(string path) : base("POST", path)
        {
        }
    }

    public class PutAttribute : RequestAttribute
    {
        public PutAttribute(string path) : base("PUT", path)
        {
        }
    }

    public class PatchAttribute : RequestAttribute
    {
        public PatchAttribute(string path) : base("PATCH", path)
        {
        }
    }

    public class DeleteAttribute : RequestAttribute
    {
        public DeleteAttribute(string path) : base("DELETE", path)
        {
        }
    }

    /// <summary>
    /// The request body is multipart/form-data, made of the method's [Field] and [Part] parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MultipartAttribute : Attribute
    {
    }
}
