/*
 * A Nancy module that answers four JSON GET routes under /api: photo stats, the current user,
 * client settings and a ping. The constructor stores the configuration section and a photo
 * repository in fields, then registers lambdas that read those fields on each request. The config
 * route builds a client settings object, choosing mobile or desktop paging values from one
 * per-request check.
 */
namespace CALLAREL.PhotoTag.WebSite.Modules
{
    using Domain;
    using Nancy;
    using WebSite.Infrastructure;
    using CALLAREL.PhotoTag.WebSite.Models;

    public class CommonModule : NancyModule
    {
        #region Constructor
        /// <summary>
        /// Route lambdas run per request, not here; they close over the fields, which are assigned
        /// before any route is registered.
        /// </summary>
        public CommonModule(IWebSiteConfiguration webConfiguration, IWebRepositoryManager repositoryManager)
        {
            // Kept so the config route can read current settings on every call.
            this._webConfig = webConfiguration.Section;
            // The stats route counts only web-ready photos, through GetActiveRecordCount.
            this._photoRepository = repositoryManager.GetRepository<Data.Repositories.PhotoRepository, Photo>(false, true, true);

            //  Get Application Stats
            this.Get["/api/stats"] = parameters =>
            {
                int photoCount = this._photoRepository.GetActiveRecordCount();

                return Response.AsJson<AppStats>(new AppStats()
                {
                    PhotoCount = photoCount
                },
                HttpStatusCode.OK);
            };

            this.Get["/api/user"] = parameters =>
            {
                var user = this.Context.CurrentUser;
                // Serializes whatever user the request context holds, with no check in this
                // handler.
                return Response.AsJson(user);
            };

            //  Get the web site config
            this.Get["/api/config"] = parameters =>
            {
                var clientConfig = new ClientConfig()
                {
                    ApplicationName = "ePhotoBox",
                    DeboucePause = this._webConfig.DeboucePause,
                    ResizePause = this._webConfig.ResizePause,
                    ThumbnailHeight = this._webConfig.ThumbnailHeight,
                    Title = this._webConfig.Title
                };

                // Set before the paging assignments below, since all three branch on this flag.
                clientConfig.IsMobile = this.IsMobileRequest();

                // Each configured speed is copied in order, and both Label and Name take the
                // configured label.
                foreach (CALLAREL.PhotoTag.SlideSpeed sSpeed in this._webConfig.SlideSpeeds)
                {
                    clientConfig.SlideSpeeds.Add(new Models.SlideSpeed()
                        {
                            Label = sSpeed.Label,
                            Name = sSpeed.Label,
                            Time = sSpeed.Time
                        });
                }

                // One flag picks all three values; for a mobile request InitialLoad, LazyLoad and
                // MaxLoad all come from their Mobile settings.
                clientConfig.Paging.InitialLoad = (clientConfig.IsMobile) ? this._webConfig.Paging.InitialLoadMobile : this._webConfig.Paging.InitialLoad;
                clientConfig.Paging.LazyLoad = (clientConfig.IsMobile) ? this._webConfig.Paging.LazyLoadMobile : this._webConfig.Paging.LazyLoad;
                clientConfig.Paging.MaxLoad = (clientConfig.IsMobile) ? this._webConfig.Paging.MaxLoadMobile : this._webConfig.Paging.MaxLoad;

                // The built-in provider goes first, then the configured ones in configuration
                // order; duplicates are not filtered.
                clientConfig.AuthProviders.Add("ePhotoBox");

                foreach (AuthProvider ap in this._webConfig.AuthProviders)
                {
                    clientConfig.AuthProviders.Add(ap.Name);
                }

                
                return Response.AsJson<ClientConfig>(clientConfig, HttpStatusCode.OK);
            };

            //  Say Hello
            this.Get["/api/ping"] = parameters =>
            {
                // A fixed body, useful for checking the site responds.
                return Response.AsJson(new { Message = "echo" }, HttpStatusCode.OK);
            };
        }
        #endregion

        #region Properties
        private WebSiteConfigurationSection _webConfig;
        private Data.Interfaces.IPhotoRepository _photoRepository;
        #endregion
    }
}
