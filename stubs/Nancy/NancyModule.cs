// Stand-in for Nancy 1.x written for this project: only the members it calls. Modules, route builders and pipelines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nancy;

public abstract class NancyModule
{
    // The context of the request this thread is handling, so a module can already see it while it is built.
    [ThreadStatic] internal static NancyContext ConstructionContext;

    internal readonly List<RouteDefinition> Routes = new();
    internal bool ExecutingRoute;

    protected NancyModule()
    {
        // Unlike Nancy, which assigns Context only after a module is built, this stub gives the
        // constructor a context: the current request's, or a placeholder GET "/" request when none
        // is set.
        Context = ConstructionContext ?? new NancyContext { Request = new Request("GET", "/") };
        Get = new RouteBuilder("GET", this);
        Post = new RouteBuilder("POST", this);
        Put = new RouteBuilder("PUT", this);
        Delete = new RouteBuilder("DELETE", this);
        Response = new DefaultResponseFormatter();
    }

    public NancyContext Context { get; set; }
    public Request Request => Context.Request;
    public IResponseFormatter Response { get; }
    public ViewRenderer View { get; } = new ViewRenderer();
    public BeforePipeline Before { get; set; } = new BeforePipeline();
    public RouteBuilder Get { get; }
    public RouteBuilder Post { get; }
    public RouteBuilder Put { get; }
    public RouteBuilder Delete { get; }

    public class RouteBuilder
    {
        readonly string _method;
        readonly NancyModule _module;

        public RouteBuilder(string method, NancyModule module)
        {
            _method = method;
            _module = module;
        }

        public Func<dynamic, dynamic> this[string path]
        {
            set => _module.Routes.Add(new RouteDefinition(_method, path, value));
        }
    }

    // Renders at once: View["name"] and View["name", model] give a text/html response.
    public class ViewRenderer
    {
        public Response this[string viewName] => ViewEngine.Render(viewName, null);
        public Response this[string viewName, object model] => ViewEngine.Render(viewName, model);
    }
}

internal class RouteDefinition
{
    public RouteDefinition(string method, string path, Func<dynamic, dynamic> action)
    {
        Method = method;
        Path = path ?? "/";
        Action = action;
        Segments = Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
    }

    public readonly string Method, Path;
    public readonly string[] Segments;
    public readonly Func<dynamic, dynamic> Action;
    public Type ModuleType;
}

public class BeforePipeline
{
    List<Func<NancyContext, Response>> _items = new();

    public void AddItemToStartOfPipeline(Func<NancyContext, Response> item) => _items.Insert(0, item);
    public void AddItemToEndOfPipeline(Func<NancyContext, Response> item) => _items.Add(item);

    // The first hook that returns a response ends the request with it.
    internal Response Invoke(NancyContext context) => _items.Select(item => item(context)).FirstOrDefault(r => r != null);
    internal BeforePipeline Clone() => new BeforePipeline { _items = _items.ToList() };
}

public class AfterPipeline
{
    List<Action<NancyContext>> _items = new();

    public void AddItemToEndOfPipeline(Action<NancyContext> item) => _items.Add(item);

    internal void Invoke(NancyContext context) => _items.ForEach(item => item(context));
    internal AfterPipeline Clone() => new AfterPipeline { _items = _items.ToList() };
}
