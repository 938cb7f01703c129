/*
 * Serves the site's root page by rendering the index view with the configured title and the built
 * script list. When the configuration requires login, every route in this module requires
 * authentication.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using CALLAREL.PhotoTag.WebSite.Infrastructure;
using System.Threading;
using System.Security.Principal;

namespace CALLAREL.PhotoTag.WebSite.Modules
{
    public class HomeModule : NancyModule
    {
        public HomeModule(IWebSiteConfiguration webConfiguration)
        {
            if(webConfiguration.Section.RequireLogin)
                this.RequiresAuthentication();

            Get["/"] = _ =>
            {
                Console.WriteLine(Thread.CurrentPrincipal.Identity.Name);
                // The anonymous model gives the view its title and scripts properties.
                var model = new { title = webConfiguration.Section.Title, scripts = Scripts.Build() };
                return View["index", model];
            };
        }
    }
}
