/*
 * Wires the Nancy host. The application container holds the two configuration objects as
 * singletons and one log instance behind both log interfaces. Each request container gets its own
 * repository manager and user mapper. Cookie sessions are enabled once at startup. Forms
 * authentication is enabled on every request with that request's user mapper, and sends signed-out
 * users to ~/account/login.
 */
using CALLAREL.Contracts;
using CALLAREL.PhotoTag.WebSite.Infrastructure;
using Nancy;
using Nancy.Authentication.Forms;
using Nancy.Bootstrapper;
using Nancy.Cryptography;
using Nancy.Session;
using Nancy.TinyIoc;

namespace CALLAREL.PhotoTag.WebSite
{
    /// <summary>
    /// Configuration and the log live as long as the application; each request gets its own
    /// repository manager (disposed with the request container) and forms authentication.
    /// </summary>
    public class Bootstrapper : DefaultNancyBootstrapper
    {
        protected override void ConfigureApplicationContainer(TinyIoCContainer container)
        {
            base.ConfigureApplicationContainer(container);
            container.Register<IWebSiteConfiguration, WebSiteConfiguration>().AsSingleton();
            container.Register<IServiceConfiguration2, ServiceConfiguration>().AsSingleton();
            container.Register<IPhotoTagAppLog>(new PhotoTagAppLog());
            // IAppLog resolves through the IPhotoTagAppLog registration, so both interfaces give
            // the same PhotoTagAppLog object.
            container.Register<IAppLog>((c, p) => c.Resolve<IPhotoTagAppLog>());
        }

        protected override void ConfigureRequestContainer(TinyIoCContainer container, NancyContext context)
        {
            base.ConfigureRequestContainer(container, context);
            // AsSingleton inside the request container means one manager per request, shared by
            // everything resolved there, the user mapper included.
            container.Register<IWebRepositoryManager, WebRepositoryManager>().AsSingleton();
            container.Register<IUserMapper, UserMapper>();
        }

        protected override void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
            base.ApplicationStartup(container, pipelines);
            CookieBasedSessions.Enable(pipelines);
        }

        protected override void RequestStartup(TinyIoCContainer container, IPipelines pipelines, NancyContext context)
        {
            base.RequestStartup(container, pipelines, context);
            FormsAuthentication.Enable(pipelines, new FormsAuthenticationConfiguration
            {
                RedirectUrl = "~/account/login",
                UserMapper = container.Resolve<IUserMapper>(),
                CryptographyConfiguration = CryptographyConfiguration.Default
            });
        }
    }
}
