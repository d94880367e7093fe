// Stands in for the Retrofit library's parameter attributes (namespace Retrofit.Parameters): where
// an API interface method's argument goes in the request.
using System;

namespace Retrofit.Parameters
{
    /// <summary>
    /// The argument is sent as the value of the named request header, as it is.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class HeaderAttribute : Attribute
    {
        internal readonly string name;

        public HeaderAttribute(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// The argument, through the converter's ToBody, is the request body (application/json).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class BodyAttribute : Attribute
    {
    }

    /// <summary>
    /// The argument, URL-escaped, takes the place of {name} in the method's path.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class PathAttribute : Attribute
    {
        internal readonly string name;

        public PathAttribute(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// The argument, URL-escaped, is sent as name=value in the query string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class QueryAttribute : Attribute
    {
        internal readonly string name;

        public QueryAttribute(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// In a [Multipart] request, the argument, through the converter's ToBody, is the named form field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class FieldAttribute : Attribute
    {
        internal readonly string name;

        public FieldAttribute(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// In a [Multipart] request, the MultipartBody argument is a file part named after the parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class PartAttribute : Attribute
    {
    }
}
