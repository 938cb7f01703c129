// Stand-in for Nancy 1.x written for this project: only the members it calls. A self host over System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Nancy.Bootstrapper;

namespace Nancy.Hosting.Self;

public class NancyHost : IDisposable
{
    readonly DefaultNancyBootstrapper _bootstrapper;
    readonly Uri[] _baseUris;
    HttpListener _listener;
    Thread _acceptThread;

    public NancyHost(INancyBootstrapper bootstrapper, params Uri[] baseUris)
    {
        // Any other INancyBootstrapper is rejected here, whereas Nancy's host accepts any.
        _bootstrapper = bootstrapper as DefaultNancyBootstrapper
            ?? throw new ArgumentException("The Nancy stand-in needs a bootstrapper derived from DefaultNancyBootstrapper.", nameof(bootstrapper));
        _baseUris = baseUris?.Length > 0 ? baseUris : throw new ArgumentException("At least one base URI is needed.", nameof(baseUris));
    }

    public void Start()
    {
        if (_listener != null) return;
        _bootstrapper.Initialise();
        var listener = new HttpListener();
        foreach (var uri in _baseUris) listener.Prefixes.Add(uri.ToString().TrimEnd('/') + "/");
        listener.Start();
        _listener = listener;
        _acceptThread = new Thread(() => Accept(listener)) { IsBackground = true, Name = "NancyHost" };
        _acceptThread.Start();
    }

    // Releases the port at once (Stop before Close: under Mono, Close alone does not wake GetContext); running requests finish on their own.
    public void Stop()
    {
        var listener = Interlocked.Exchange(ref _listener, null);
        if (listener == null) return;
        try { listener.Stop(); listener.Close(); } catch (Exception) { }
        _acceptThread?.Join(2000);
        _acceptThread = null;
    }

    public void Dispose() => Stop();

    void Accept(HttpListener listener)
    {
        while (listener.IsListening)
        {
            try
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Process(context));
            }
            catch (Exception) when (listener.IsListening) { }
            catch (Exception) { return; }
        }
    }

    void Process(HttpListenerContext listenerContext)
    {
        var output = listenerContext.Response;
        try
        {
            var request = ToRequest(listenerContext.Request);
            var response = _bootstrapper.HandleRequest(request, out var body);
            output.StatusCode = (int)response.StatusCode;
            if (!string.IsNullOrEmpty(response.ContentType)) output.ContentType = response.ContentType;
            foreach (var header in response.Headers)
            {
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) output.ContentType = header.Value;
                else if (header.Key.Equals("Location", StringComparison.OrdinalIgnoreCase)) output.RedirectLocation = header.Value;
                else if (!header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) output.AddHeader(header.Key, header.Value);
            }
            foreach (var cookie in response.Cookies) output.Headers.Add("Set-Cookie", cookie.ToString());
            output.ContentLength64 = body.Length;
            output.OutputStream.Write(body, 0, body.Length);
        }
        catch (Exception e) { Trace.TraceWarning("Nancy stand-in: a response could not be sent: " + e.Message); }
        finally
        {
            try { output.Close(); } catch (Exception) { }
        }
    }

    Request ToRequest(HttpListenerRequest source)
    {
        var raw = source.RawUrl ?? "/";
        if (Uri.TryCreate(raw, UriKind.Absolute, out var absolute) && raw.Contains("://")) raw = absolute.PathAndQuery;
        var q = raw.IndexOf('?');
        // The path stays the full request path, not relative to the base URI as in Nancy, so a
        // base URI ending in /app keeps /app in route matching.
        var path = q < 0 ? raw : raw.Substring(0, q);
        var headers = source.Headers.AllKeys.ToDictionary(k => k, k => (IEnumerable<string>)new[] { source.Headers[k] }, StringComparer.OrdinalIgnoreCase);
        return new Request(source.HttpMethod, path, q < 0 ? "" : raw.Substring(q + 1), headers,
            source.HasEntityBody ? source.InputStream : null, source.RemoteEndPoint?.Address.ToString() ?? "");
    }
}
