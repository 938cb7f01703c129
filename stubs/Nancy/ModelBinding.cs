// Stand-in for Nancy 1.x written for this project: only the members it calls. Model binding from the query string and a form or JSON body.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace Nancy.ModelBinding;

public static class ModuleExtensions
{
    // Binds when the result is converted to a type: LoginParams p = this.Bind();
    public static dynamic Bind(this NancyModule module) => new DynamicBinder(module.Context);

    public static T Bind<T>(this NancyModule module) => (T)Binder.Bind(module.Context, typeof(T), new string[0]);

    public static T Bind<T>(this NancyModule module, params string[] blacklistedProperties) =>
        (T)Binder.Bind(module.Context, typeof(T), blacklistedProperties ?? new string[0]);
}

internal class DynamicBinder : DynamicObject
{
    readonly NancyContext _context;

    public DynamicBinder(NancyContext context) => _context = context;

    public override bool TryConvert(ConvertBinder binder, out object result)
    {
        result = Binder.Bind(_context, binder.Type, new string[0]);
        return true;
    }
}

internal static class Binder
{
    // The query string first, then the form or JSON body (names in any case); a collection binds from a JSON array body.
    public static object Bind(NancyContext context, Type type, string[] blacklist)
    {
        var request = context.Request;
        var data = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var source in new DynamicDictionary[] { request.Query, request.Form })
            foreach (var key in source.Keys) data[key] = source.RawValue(key);

        object json = null;
        var contentType = request.Headers.ContentType;
        if (!contentType.StartsWith(Request.FormContentType, StringComparison.OrdinalIgnoreCase))
        {
            request.Body.Position = 0;
            var text = new StreamReader(request.Body, Encoding.UTF8).ReadToEnd().Trim();
            request.Body.Position = 0;
            if (text.Length > 0 && (contentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0 || text[0] == '{' || text[0] == '['))
                json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(text);
        }
        if (json is IDictionary<string, object> members)
            foreach (var pair in members) data[pair.Key] = pair.Value;

        if (ValueConverter.IsCollection(type)) return ValueConverter.ToCollection(json as object[] ?? new object[0], type, blacklist);
        if (type == typeof(string) || type.IsValueType) return ValueConverter.To(null, type);
        return ValueConverter.Populate(Activator.CreateInstance(type), data, blacklist);
    }
}
