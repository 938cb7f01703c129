// Stand-in for Nancy 1.x written for this project: only the members it calls. Request, headers, URL and context.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using Nancy.Security;
using Nancy.Session;

namespace Nancy;

public class NancyContext
{
    public Request Request { get; set; }
    public Response Response { get; set; }
    public IUserIdentity CurrentUser { get; set; }
    public IDictionary<string, object> Items { get; } = new Dictionary<string, object>();
}

public class Url
{
    public string Path { get; set; } = "/";
    public string Query { get; set; } = "";
}

public class RequestHeaders
{
    readonly Dictionary<string, string[]> _headers = new(StringComparer.OrdinalIgnoreCase);

    public RequestHeaders(IDictionary<string, IEnumerable<string>> headers)
    {
        foreach (var h in headers ?? new Dictionary<string, IEnumerable<string>>())
            _headers[h.Key] = h.Value.ToArray();
    }

    public IEnumerable<string> this[string name] => _headers.TryGetValue(name, out var values) ? values : new string[0];
    public string UserAgent => string.Join(", ", this["User-Agent"]);
    public string ContentType => this["Content-Type"].FirstOrDefault() ?? "";
}

public class Request
{
    internal const string FormContentType = "application/x-www-form-urlencoded";

    // path is the raw (still URL-encoded) path; the body is copied so it can be read more than once.
    public Request(string method, string path, string queryString = "", IDictionary<string, IEnumerable<string>> headers = null,
        Stream body = null, string userHostAddress = "127.0.0.1")
    {
        Method = (method ?? "GET").ToUpperInvariant();
        RawPath = string.IsNullOrEmpty(path) ? "/" : path;
        queryString = (queryString ?? "").TrimStart('?');
        // Url holds only Path and Query here; Nancy's Url also carries scheme, host, port and base
        // path.
        Url = new Url { Path = RawPath, Query = queryString.Length > 0 ? "?" + queryString : "" };
        Headers = new RequestHeaders(headers);
        UserHostAddress = userHostAddress;

        var copy = new MemoryStream();
        body?.CopyTo(copy);
        copy.Position = 0;
        Body = copy;

        Query = Parse(queryString);
        // Only URL-encoded forms are parsed; a multipart body, which Nancy parses into Form and
        // Files, leaves Form empty.
        Form = Parse(Headers.ContentType.StartsWith(FormContentType, StringComparison.OrdinalIgnoreCase) ? Encoding.UTF8.GetString(copy.ToArray()) : "");
        foreach (var part in Headers["Cookie"].SelectMany(h => h.Split(';')))
        {
            var eq = part.IndexOf('=');
            var name = eq > 0 ? part.Substring(0, eq).Trim() : "";
            if (name.Length > 0 && !Cookies.ContainsKey(name)) Cookies[name] = Uri.UnescapeDataString(part.Substring(eq + 1).Trim());
        }
    }

    public string Method { get; }
    internal string RawPath { get; }
    public Url Url { get; }
    public dynamic Query { get; set; }
    public dynamic Form { get; set; }
    public RequestHeaders Headers { get; }
    public Stream Body { get; }
    public IDictionary<string, string> Cookies { get; } = new Dictionary<string, string>();
    public ISession Session { get; set; } = new NullSession();
    public string UserHostAddress { get; }

    static DynamicDictionary Parse(string text)
    {
        // Mono's System.Web would swap in the web configuration system, so decode with System.Net.
        var result = new DynamicDictionary();
        foreach (var pair in (text ?? "").TrimStart('?').Split('&').Where(p => p.Length > 0))
        {
            int eq = pair.IndexOf('=');
            var key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            var value = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            result[key] = result[key].HasValue ? result[key] + "," + value : value;
        }
        return result;
    }
}
