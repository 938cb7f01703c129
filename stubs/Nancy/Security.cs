// Stand-in for Nancy 1.x written for this project: only the members it calls. User identity and authentication/claims checks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nancy.Security;

public interface IUserIdentity
{
    string UserName { get; }
    IEnumerable<string> Claims { get; }
}

// Called in a module constructor these guard every route of the module; called inside a route they act at once.
public static class ModuleSecurity
{
    public static void RequiresAuthentication(this NancyModule module) => Require(module, new string[0]);

    public static void RequiresClaims(this NancyModule module, IEnumerable<string> requiredClaims) =>
        Require(module, (requiredClaims ?? new string[0]).ToArray());

    static void Require(NancyModule module, string[] claims)
    {
        if (!module.ExecutingRoute)
            module.Before.AddItemToEndOfPipeline(context => Check(context, claims));
        else if (Check(module.Context, claims) is Response response)
            throw new HaltException(response);
    }

    // 401 without a signed-in user, 403 when a required claim is missing.
    static Response Check(NancyContext context, string[] claims)
    {
        var user = context.CurrentUser;
        if (string.IsNullOrWhiteSpace(user?.UserName)) return HttpStatusCode.Unauthorized;
        return claims.All((user.Claims ?? new string[0]).Contains) ? null : HttpStatusCode.Forbidden;
    }
}

// Thrown inside a route to end the request with the response it carries.
internal class HaltException : Exception
{
    public HaltException(Response response) : base("Request halted with status " + (int)response.StatusCode) => Response = response;
    public Response Response { get; }
}
