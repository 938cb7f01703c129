// Stand-in for Nancy 1.x written for this project: only the members it calls. Bootstrapper, module discovery, routing and the request engine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Nancy.Bootstrapper;
using Nancy.Security;
using Nancy.TinyIoc;

namespace Nancy;

public class DefaultNancyBootstrapper : INancyBootstrapper
{
    readonly object _initLock = new();
    TinyIoCContainer _container;
    Pipelines _pipelines;
    List<RouteDefinition> _routes;

    protected virtual void ConfigureApplicationContainer(TinyIoCContainer container) { }
    protected virtual void ConfigureRequestContainer(TinyIoCContainer container, NancyContext context) { }
    protected virtual void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines) { }
    protected virtual void RequestStartup(TinyIoCContainer container, IPipelines pipelines, NancyContext context) { }

    // Builds the application container and pipelines, then every module once (from a request container) to learn its routes.
    public void Initialise()
    {
        lock (_initLock)
        {
            if (_routes != null) return;
            _container = new TinyIoCContainer();
            ConfigureApplicationContainer(_container);
            _pipelines = new Pipelines();
            ApplicationStartup(_container, _pipelines);

            var routes = new List<RouteDefinition>();
            var context = new NancyContext { Request = new Request("GET", "/") };
            using (var requestContainer = _container.GetChildContainer())
            {
                ConfigureRequestContainer(requestContainer, context);
                foreach (var type in ModuleTypes())
                {
                    try { routes.AddRange(CreateModule(type, requestContainer, context).Routes); }
                    catch (Exception e) { throw new InvalidOperationException("Nancy stand-in: could not build module " + type.FullName + " to learn its routes: " + e.Message, e); }
                    routes.Where(r => r.ModuleType == null).ToList().ForEach(r => r.ModuleType = type);
                }
            }
            _routes = routes;
        }
    }

    // Non-abstract modules in the bootstrapper's assembly and in loaded assemblies that reference Nancy.
    IEnumerable<Type> ModuleTypes()
    {
        var nancy = typeof(NancyModule).Assembly;
        bool ReferencesNancy(Assembly a)
        {
            try { return a.GetReferencedAssemblies().Any(r => r.Name == nancy.GetName().Name); }
            catch (Exception) { return false; }
        }
        Type[] TypesOf(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }
        // Only the bootstrapper's assembly and assemblies already loaded are scanned, unlike
        // Nancy, which also loads assemblies from the application directory that reference it.
        return new[] { GetType().Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a != nancy && ReferencesNancy(a)))
            .Distinct().SelectMany(TypesOf)
            .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(NancyModule).IsAssignableFrom(t))
            .OrderBy(t => t.FullName, StringComparer.Ordinal);
    }

    static NancyModule CreateModule(Type type, TinyIoCContainer container, NancyContext context)
    {
        NancyModule.ConstructionContext = context;
        try { return (NancyModule)container.Resolve(type); }
        finally { NancyModule.ConstructionContext = null; }
    }

    // One request: request container, request startup, before hooks, route, after hooks; the body is rendered before the container is disposed.
    internal Response HandleRequest(Request request, out byte[] body)
    {
        Initialise();
        var context = new NancyContext { Request = request };
        var requestContainer = _container.GetChildContainer();
        try
        {
            Pipelines pipelines = null;
            try
            {
                ConfigureRequestContainer(requestContainer, context);
                pipelines = _pipelines.Clone();
                RequestStartup(requestContainer, pipelines, context);
                context.Response = pipelines.BeforeRequest.Invoke(context) ?? Route(context, requestContainer);
            }
            catch (Exception e) { context.Response = Error(e); }
            try { pipelines?.AfterRequest.Invoke(context); }
            catch (Exception e) { context.Response = Error(e); }

            body = Render(context);
            return context.Response;
        }
        finally
        {
            try { requestContainer.Dispose(); }
            catch (Exception e) { Trace.TraceError("Nancy stand-in: disposing the request container failed: " + e); }
        }
    }

    static byte[] Render(NancyContext context)
    {
        context.Response ??= HttpStatusCode.OK;
        try
        {
            using var buffer = new MemoryStream();
            context.Response.Contents?.Invoke(buffer);
            return buffer.ToArray();
        }
        catch (Exception e)
        {
            context.Response = Error(e);
            return Render(context);
        }
    }

    /// <summary>
    /// Any other exception becomes a 500 whose plain-text body is the full exception text, and no
    /// OnError pipeline exists, unlike Nancy, which runs OnError hooks and then its error page.
    /// </summary>
    static Response Error(Exception e) =>
        e is HaltException halt ? halt.Response : Response.Text(HttpStatusCode.InternalServerError, "text/plain; charset=utf-8", e.ToString());

    Response Route(NancyContext context, TinyIoCContainer requestContainer)
    {
        var request = context.Request;
        var match = Match(request.Method, request.RawPath, out var parameters);
        // Only an exact method match counts: no automatic HEAD for GET routes and no 405 for a
        // path served under another method, both of which Nancy gives.
        if (match == null) return HttpStatusCode.NotFound;

        var module = CreateModule(match.ModuleType, requestContainer, context);
        module.Context = context;
        var route = module.Routes.LastOrDefault(r => r.Method == match.Method && r.Path == match.Path);
        if (route == null) throw new InvalidOperationException("Nancy stand-in: " + match.ModuleType.FullName + " did not register " + match.Method + " " + match.Path + " again.");
        if (module.Before.Invoke(context) is Response before) return before;

        object result;
        module.ExecutingRoute = true;
        // A returned model is always written as JSON below, unlike Nancy, which negotiates JSON,
        // XML or a view from the Accept header.
        try { result = route.Action(parameters); }
        finally { module.ExecutingRoute = false; }

        // A Response as is, a status code as an empty response, a string as HTML, anything else (null too) as JSON.
        return result switch
        {
            Response response => response,
            HttpStatusCode status => status,
            string html => html,
            _ => new DefaultResponseFormatter().AsJson(result)
        };
    }

    // Literal segments win over captures; trailing slashes are ignored; captured values are URL-decoded.
    RouteDefinition Match(string method, string rawPath, out DynamicDictionary parameters)
    {
        var segments = rawPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        RouteDefinition best = null;
        var bestScore = -1;
        parameters = new DynamicDictionary();
        foreach (var route in _routes.Where(r => r.Method == method && r.Segments.Length == segments.Length))
        {
            var score = 0;
            var captures = new DynamicDictionary();
            for (var i = 0; i < segments.Length && score >= 0; i++)
            {
                var template = route.Segments[i];
                // Only a whole {name} segment is a capture; optional, greedy or constrained
                // parameters that Nancy supports are not understood, so {id:int} captures under
                // the name id:int.
                if (template.StartsWith("{") && template.EndsWith("}")) captures[template.Substring(1, template.Length - 2)] = segments[i];
                else score = string.Equals(template, segments[i], StringComparison.OrdinalIgnoreCase) ? score + 1 : -1;
            }
            if (score > bestScore)
            {
                best = route;
                bestScore = score;
                parameters = captures;
            }
        }
        return best;
    }
}
