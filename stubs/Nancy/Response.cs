// Stand-in for Nancy 1.x written for this project: only the members it calls. Responses, status codes, JSON and redirects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web.Script.Serialization;
using Nancy.Cookies;

namespace Nancy;

public enum HttpStatusCode
{
    OK = 200, Accepted = 202, SeeOther = 303,
    BadRequest = 400, Unauthorized = 401, Forbidden = 403, NotFound = 404,
    InternalServerError = 500
}

public class Response : IDisposable
{
    public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
    public string ContentType { get; set; } = "text/html";
    public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public IList<NancyCookie> Cookies { get; } = new List<NancyCookie>();
    public Action<Stream> Contents { get; set; } = stream => { };

    // Nothing is held open by a response, so disposing it before it is sent is harmless.
    public void Dispose() { }

    public static implicit operator Response(HttpStatusCode statusCode) => new Response { StatusCode = statusCode };
    public static implicit operator Response(string contents) => Text(HttpStatusCode.OK, "text/html; charset=utf-8", contents);

    internal static Response Text(HttpStatusCode status, string contentType, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text ?? "");
        return new Response { StatusCode = status, ContentType = contentType, Contents = s => s.Write(bytes, 0, bytes.Length) };
    }

    // A 303 See Other; "~/x" means "/x".
    internal static Response Redirect(string location)
    {
        var response = new Response { StatusCode = HttpStatusCode.SeeOther };
        // Nancy's AsRedirect expands "~" to the application's base path, while this stub only
        // drops the "~". The two give the same URL only when the site runs at the root.
        response.Headers["Location"] = string.IsNullOrEmpty(location) ? "/" : location.StartsWith("~") ? location.Substring(1) : location;
        return response;
    }
}

public interface IResponseFormatter
{
}

internal class DefaultResponseFormatter : IResponseFormatter
{
}

public static class FormatterExtensions
{
    public static Response AsJson<TModel>(this IResponseFormatter formatter, TModel model, HttpStatusCode statusCode = HttpStatusCode.OK) =>
        Response.Text(statusCode, "application/json; charset=utf-8", Json.Serialize(model));

    public static Response AsRedirect(this IResponseFormatter formatter, string location) => Response.Redirect(location);
}

// Turns the model into dictionaries and lists with camelCased names (dates as ISO 8601), then JavaScriptSerializer writes it.
internal static class Json
{
    public static string Serialize(object model) =>
        new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 1000 }.Serialize(Prepare(model, new HashSet<object>(new ReferenceComparer())));

    static string CamelCase(string name) => string.IsNullOrEmpty(name) ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);

    static object Prepare(object value, HashSet<object> path)
    {
        var type = value?.GetType();
        if (value == null || value is string || type.IsPrimitive || type.IsEnum || value is decimal || value is Guid) return value;
        if (value is DateTime date) return date.ToString("o", CultureInfo.InvariantCulture);
        if (value is DynamicDictionaryValue dynamicValue) return Prepare(dynamicValue.Value, path);
        if (!path.Add(value)) throw new InvalidOperationException("A circular reference was detected while serializing an object of type " + type.FullName + ".");
        try
        {
            var result = new Dictionary<string, object>();
            if (value is IDictionary dictionary)
                foreach (DictionaryEntry entry in dictionary) result[CamelCase(Convert.ToString(entry.Key, CultureInfo.InvariantCulture))] = Prepare(entry.Value, path);
            else if (value is IEnumerable list)
                return list.Cast<object>().Select(item => Prepare(item, path)).ToList();
            else
                foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.GetGetMethod() != null && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(ScriptIgnoreAttribute), true))
                        result[CamelCase(p.Name)] = Prepare(p.GetValue(value, null), path);
            return result;
        }
        finally { path.Remove(value); }
    }

    sealed class ReferenceComparer : IEqualityComparer<object>
    {
        public new bool Equals(object x, object y) => ReferenceEquals(x, y);
        public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
