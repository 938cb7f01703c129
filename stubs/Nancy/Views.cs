// Stand-in for Nancy 1.x written for this project: only the members it calls. A small subset of the Super Simple View Engine.
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Net;

namespace Nancy;

// Renders <base dir>/Views/<name>.sshtml: @Model.X, @!Model.X (HTML-encoded), @If.Model.X ... @EndIf (not nested).
internal static class ViewEngine
{
    static readonly Regex Conditional = new(@"@If\.Model((?:\.\w+)+);?(.*?)@EndIf;?", RegexOptions.Singleline);
    static readonly Regex Substitution = new(@"@(!?)Model((?:\.\w+)*)(?!\w);?");

    public static Response Render(string viewName, object model)
    {
        var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views", viewName + ".sshtml");
        if (!File.Exists(file))
            return Response.Text(HttpStatusCode.InternalServerError, "text/plain; charset=utf-8", "View '" + viewName + "' was not found: " + file);

        var html = Conditional.Replace(File.ReadAllText(file), m =>
        {
            var truthy = TryGet(model, m.Groups[1].Value, out var value) && (value is bool b ? b : value != null);
            return truthy ? m.Groups[2].Value : "";
        });
        return Substitution.Replace(html, m =>
        {
            if (!TryGet(model, m.Groups[2].Value, out var value)) return "[ERR!]";
            var text = Convert.ToString(value) ?? "";
            return m.Groups[1].Value == "!" ? WebUtility.HtmlEncode(text) : text;
        });
    }

    // Follows a dotted path through properties; false when a name is missing.
    static bool TryGet(object model, string path, out object value)
    {
        value = model;
        foreach (var name in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var property = value?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null) return false;
            value = property.GetValue(value, null);
        }
        return true;
    }
}
