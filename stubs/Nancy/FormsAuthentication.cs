// Stand-in for Nancy 1.x written for this project: only the members it calls. Forms authentication with an HMAC-signed cookie.
using System;
using System.Linq;
using Nancy.Bootstrapper;
using Nancy.Cookies;
using Nancy.Cryptography;
using Nancy.Extensions;
using Nancy.Security;

namespace Nancy.Authentication.Forms;

public interface IUserMapper
{
    IUserIdentity GetUserFromIdentifier(Guid identifier, NancyContext context);
}

public class FormsAuthenticationConfiguration
{
    public string RedirectUrl { get; set; }
    public IUserMapper UserMapper { get; set; }
    public CryptographyConfiguration CryptographyConfiguration { get; set; }
}

public static class FormsAuthentication
{
    internal const string CookieName = "_ncfa";
    const string ConfigurationKey = "nancy.formsauthentication.configuration";

    // Before: the cookie "_ncfa" (user id + HMAC) sets CurrentUser. After: a 401 for a non-ajax request becomes a redirect to the login page.
    public static void Enable(IPipelines pipelines, FormsAuthenticationConfiguration configuration)
    {
        // A missing RedirectUrl falls back to ~/login here, whereas Nancy rejects a configuration
        // without one unless redirects are disabled.
        if (configuration?.UserMapper == null) throw new ArgumentException("Forms authentication needs a configuration with a UserMapper.");

        pipelines.BeforeRequest.AddItemToEndOfPipeline(context =>
        {
            context.Items[ConfigurationKey] = configuration;
            if (context.Request.Cookies.TryGetValue(CookieName, out var cookie) && ReadCookie(cookie, Crypto(configuration)) is Guid id)
                context.CurrentUser = configuration.UserMapper.GetUserFromIdentifier(id, context);
            return null;
        });

        pipelines.AfterRequest.AddItemToEndOfPipeline(context =>
        {
            var old = context.Response;
            if (old?.StatusCode != HttpStatusCode.Unauthorized || context.Request.IsAjaxRequest()) return;
            var target = configuration.RedirectUrl ?? "~/login";
            var returnUrl = Uri.EscapeDataString(context.Request.Url.Path + context.Request.Url.Query);
            context.Response = Response.Redirect(target + (target.Contains("?") ? "&" : "?") + "returnUrl=" + returnUrl);
            foreach (var c in old.Cookies) context.Response.Cookies.Add(c);
        });
    }

    internal static CryptographyConfiguration Crypto(FormsAuthenticationConfiguration configuration) =>
        configuration?.CryptographyConfiguration ?? CryptographyConfiguration.Default;

    internal static CryptographyConfiguration Crypto(NancyContext context) =>
        Crypto(context.Items.TryGetValue(ConfigurationKey, out var c) ? c as FormsAuthenticationConfiguration : null);

    /// <summary>
    /// The cookie holds the user id in clear hex plus a hex HMAC-SHA256, unlike Nancy, which
    /// encrypts the id before signing it.
    /// </summary>
    internal static string MakeCookie(Guid id, CryptographyConfiguration crypto) => id.ToString("N") + "." + crypto.Sign(id.ToString("N"));

    internal static Guid? ReadCookie(string value, CryptographyConfiguration crypto)
    {
        var parts = value.Split('.');
        if (parts.Length != 2 || !Guid.TryParse(parts[0], out var id)) return null;
        var expected = crypto.Sign(parts[0]);
        var difference = expected.Length ^ parts[1].Length;
        for (var i = 0; i < Math.Min(expected.Length, parts[1].Length); i++) difference |= expected[i] ^ parts[1][i];
        return difference == 0 ? id : null;
    }
}

public static class ModuleExtensions
{
    // Sets the cookie and redirects to the query's returnUrl when it is local, else to the fallback.
    public static Response LoginAndRedirect(this NancyModule module, Guid userIdentifier, DateTime? cookieExpiry = null, string fallbackRedirectUrl = "/")
    {
        string returnUrl = module.Request.Query.returnUrl;
        var local = returnUrl != null && returnUrl.StartsWith("/") && !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\");
        var response = Response.Redirect(local ? returnUrl : fallbackRedirectUrl);
        var value = FormsAuthentication.MakeCookie(userIdentifier, FormsAuthentication.Crypto(module.Context));
        response.Cookies.Add(new NancyCookie(FormsAuthentication.CookieName, value, true, cookieExpiry));
        return response;
    }

    /// <summary>
    /// This always redirects, even for an ajax request, unlike Nancy's Logout, which answers an
    /// ajax request without a redirect.
    /// </summary>
    public static Response Logout(this NancyModule module, string redirectUrl)
    {
        var response = Response.Redirect(redirectUrl);
        response.Cookies.Add(new NancyCookie(FormsAuthentication.CookieName, "", true, new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
        module.Context.CurrentUser = null;
        return response;
    }
}
