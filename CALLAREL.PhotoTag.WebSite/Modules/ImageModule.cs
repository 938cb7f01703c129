/*
 * Serves photo files from the configured photos folder, chosen by a type subfolder and a file
 * name. A before-hook runs first and answers 401 to anonymous requests when login is required. The
 * route then resolves the full path, confines it to the photos root and streams the file.
 */
using Nancy;
using CALLAREL.PhotoTag.Domain;
using CALLAREL.PhotoTag.WebSite.Infrastructure;
using System;
using System.IO;

namespace CALLAREL.PhotoTag.WebSite.Modules
{
    public class ImageModule : NancyModule
    {
        public ImageModule(IWebSiteConfiguration webConfiguration, IServiceConfiguration2 serviceConfiguration)
        {
            // A non-null returned response ends the request before the route runs; null lets the
            // route proceed.
            Before.AddItemToStartOfPipeline(context =>
                {
                    if (Context.CurrentUser == null && webConfiguration.Section.RequireLogin)
                    {
                        context.Response = new Response();
                        context.Response.StatusCode = HttpStatusCode.Unauthorized;
                    }

                    return context.Response;
                });

            Get["/image/{type}/{file}"] = parameters =>
            {
                string fullFileName = "";
                try
                {
                    string filename;
                    if (parameters.file.HasValue)
                        filename = parameters.file;
                    else
                        filename = "";

                    string subFolder;
                    // A missing type falls back to the Original subfolder.
                    if (parameters.type.HasValue)
                        subFolder = parameters.type;
                    else
                        subFolder = PhotoImageType.Original.ToString();

                    var location = new PhotoTag.Dto.FileLocation(filename, subFolder);

                    string basePath = serviceConfiguration.Section.SystemPhotosPath;
                    // An empty configured path resolves against the current directory.
                    string rootPath = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
                    // The trailing separator stops a sibling folder from matching: a root of
                    // /photos must not accept /photos2/a.jpg.
                    string rootPrefix = rootPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                        ? rootPath
                        : rootPath + Path.DirectorySeparatorChar;

                    // GetFullPath collapses ".." segments: with root /p, "../x" becomes /x, which
                    // then fails the prefix check.
                    fullFileName = Path.GetFullPath(Path.Combine(rootPath, location.ToString()));

                    if (!fullFileName.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return HttpStatusCode.BadRequest;
                    }
                }
                catch (Exception)
                {
                    // Invalid path characters make the Path methods throw, and that is reported as
                    // a bad request.
                    return HttpStatusCode.BadRequest;
                }

                if (!File.Exists(fullFileName))
                {
                    return HttpStatusCode.NotFound;
                }

                using (var response = Response.FromFileStream(fullFileName))
                {
                    return response;
                }
            };
        }
    }
}
