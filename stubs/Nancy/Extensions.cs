// Stand-in for Nancy 1.x written for this project: only the members it calls. Request extension methods.
using System;
using System.Linq;

namespace Nancy.Extensions;

public static class RequestExtensions
{
    public static bool IsAjaxRequest(this Request request) =>
        request.Headers["X-Requested-With"].Any(v => v.Equals("XMLHttpRequest", StringComparison.OrdinalIgnoreCase));
}
