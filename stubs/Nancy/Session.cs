// Stand-in for Nancy 1.x written for this project: only the members it calls. In-memory sessions keyed by a cookie.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Nancy.Bootstrapper;
using Nancy.Cookies;

namespace Nancy.Session;

public interface ISession
{
    object this[string key] { get; set; }
}

// The session of a request when sessions are not enabled: usable, but forgotten after the request.
internal class NullSession : ISession
{
    readonly Dictionary<string, object> _values = new();
    internal bool Written;

    public object this[string key]
    {
        get { lock (_values) return _values.TryGetValue(key, out var value) ? value : null; }
        set { lock (_values) { _values[key] = value; Written = true; } }
    }
}

internal class MemorySession : NullSession
{
    public string Id;
}

public static class CookieBasedSessions
{
    const string CookieName = "_nsid";
    static readonly ConcurrentDictionary<string, MemorySession> Store = new();

    // Objects stay in this process's memory as they are; the cookie holds a random id, set on the first write.
    public static void Enable(IPipelines pipelines)
    {
        pipelines.BeforeRequest.AddItemToStartOfPipeline(context =>
        {
            if (!context.Request.Cookies.TryGetValue(CookieName, out var id) || !Store.TryGetValue(id, out var session))
                session = new MemorySession();
            context.Request.Session = session;
            return null;
        });

        pipelines.AfterRequest.AddItemToEndOfPipeline(context =>
        {
            if (context.Request.Session is not MemorySession { Id: null, Written: true } session || context.Response == null) return;
            var bytes = new byte[24];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            session.Id = string.Concat(bytes.Select(b => b.ToString("x2")));
            Store[session.Id] = session;
            context.Response.Cookies.Add(new NancyCookie(CookieName, session.Id));
        });
    }
}
