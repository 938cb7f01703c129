// Stand-in for Nancy 1.x written for this project: only the members it calls. Response cookies.
using System;
using System.Globalization;

namespace Nancy.Cookies;

public class NancyCookie
{
    public NancyCookie(string name, string value, bool httpOnly = true, DateTime? expires = null)
    {
        Name = name;
        Value = value;
        HttpOnly = httpOnly;
        Expires = expires;
    }

    public string Name { get; set; }
    public string Value { get; set; }
    public string Path { get; set; } = "/";
    public DateTime? Expires { get; set; }
    public bool HttpOnly { get; set; }

    // The Set-Cookie header value; without Expires it is a session cookie.
    public override string ToString() =>
        Name + "=" + Uri.EscapeDataString(Value ?? "")
        + (Expires.HasValue ? "; expires=" + Expires.Value.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture) : "")
        + "; path=" + (Path ?? "/") + (HttpOnly ? "; HttpOnly" : "");
}
