/*
 * Integration tests for the site's routes that need no seeded rows: health and ping replies, the
 * config for desktop versus mobile browsers, sign-in, lockout, sign-out, the account pages, and
 * image serving from the photos folder. The tests share the "Site" collection fixture with
 * SiteDataTests. One test builds its own short-lived Site with a bootstrapper that turns guest
 * sign-in off.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using CALLAREL.PhotoTag.WebSite;
using Nancy.TinyIoc;
using Xunit;

namespace CALLAREL.PhotoTag.Tests
{
    /// <summary>
    /// The site's jobs that need no database.
    /// </summary>
    [Collection("Site")]
    public class WebSiteTests
    {
        private readonly Site _site;

        public WebSiteTests(Site site) { _site = site; }

        [Fact]
        public void HealthRoutesAnswerOk()
        {
            var browser = _site.Browser();
            Assert.Equal(HttpStatusCode.OK, browser.Get("/test").StatusCode);
            Assert.Equal(HttpStatusCode.OK, browser.Get("/collect").StatusCode);
        }

        [Fact]
        public void PingEchoes()
        {
            Assert.Equal("echo", Browser.Json(_site.Browser().Get("/api/ping"))["message"]);
        }

        [Fact]
        public void ConfigPagesByDesktopOrMobileBrowser()
        {
            var desktop = Browser.Json(_site.Browser().Get("/api/config", userAgent: "Mozilla/5.0 (X11; Linux x86_64)"));
            var mobile = Browser.Json(_site.Browser().Get("/api/config", userAgent: "Mozilla/5.0 (Linux; Android 14) Mobile"));

            Assert.Equal("ePhotoBox", desktop["title"]);
            // Five sign-in providers are listed, and the slide speeds follow in the order given
            // below.
            Assert.Equal(new object[] { "ePhotoBox", "FaceBook", "Google", "Twitter", "WindowsLive" }, desktop["authProviders"]);
            Assert.Equal(new[] { "Slow", "Normal", "Fast" }, ((object[])desktop["slideSpeeds"]).Select(s => ((dynamic)s)["label"]).Cast<string>());
            // The choice comes only from the user agent: the Android string with "Mobile" gets the
            // mobile paging of 30 initial, 15 lazy and 300 maximum, while the desktop gets an
            // initial load of 100.
            Assert.False(desktop["isMobile"]);
            Assert.Equal(100, desktop["paging"]["initialLoad"]);
            Assert.True(mobile["isMobile"]);
            Assert.Equal(new[] { 30, 15, 300 }, new int[] { mobile["paging"]["initialLoad"], mobile["paging"]["lazyLoad"], mobile["paging"]["maxLoad"] });
        }

        [Fact]
        public void IndexRedirectsAnonymousBrowsersAndShowsTheTitleWhenSignedIn()
        {
            var anonymous = _site.Browser().Get("/");
            Assert.Equal(HttpStatusCode.SeeOther, anonymous.StatusCode);
            // Anonymous requests get 303 to the login page, with the requested path URL-encoded as
            // returnUrl.
            Assert.Equal("/account/login?returnUrl=%2F", anonymous.Headers.Location.OriginalString);

            var page = _site.Admin().Get("/");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("<title>ePhotoBox</title>", Browser.Text(page));
        }

        [Fact]
        public void AdminSignsInOnlyWithTheRightPassword()
        {
            var browser = _site.Browser();
            var wrong = browser.Login("admin", "wrong");
            Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
            Assert.Contains("User name/password is incorrect.", Browser.Text(wrong));

            // A wrong password gets 200 with the form and an error, while success gets a 303 to
            // "/".
            var right = browser.Login("Admin", "admin123", rememberMe: true);
            Assert.Equal(HttpStatusCode.SeeOther, right.StatusCode);
            Assert.Equal("/", right.Headers.Location.OriginalString);
            var cookie = browser.Cookies.GetCookies(_site.BaseUri).Cast<Cookie>().Single(c => c.Name == "_ncfa");
            // With remember-me, the "_ncfa" sign-in cookie is dated more than 13 days ahead, so
            // Reopen in SiteDataTests keeps it.
            Assert.True(cookie.Expires > DateTime.Now.AddDays(13), "remember-me keeps the sign-in for rememberLoginDays");
            Assert.Equal(HttpStatusCode.OK, browser.Get("/").StatusCode);
        }

        [Fact]
        public void GuestSignsInUnlessGuestsAreDisabled()
        {
            Assert.Equal(HttpStatusCode.SeeOther, _site.Browser().Login("guest", "guest123").StatusCode);

            // A separate Site built with the bootstrapper below, and disposed at the end of the
            // block, so the shared fixture keeps guest sign-in on.
            using (var site = new Site(new GuestDisabledBootstrapper()))
            {
                var response = site.Browser().Login("guest", "guest123");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("Guest account has been disabled.", Browser.Text(response));
            }
        }

        [Fact]
        public void RepeatedFailuresLockTheAccountOut()
        {
            var browser = _site.Browser();
            const string ip = "192.0.2.15";
            // Four wrong attempts (i = 1 to 4) still get the plain error, and the fifth is refused
            // as a lockout.
            for (int i = 1; i < 5; i++)
                Assert.Contains("User name/password is incorrect.", Browser.Text(browser.Login("guest", "wrong", clientIp: ip)));

            Assert.Contains("Login attempts exceeded.", Browser.Text(browser.Login("guest", "wrong", clientIp: ip)));
            Assert.Contains("Login attempts exceeded.", Browser.Text(browser.Login("guest", "guest123", clientIp: ip)));
            // A different client address can still sign in, so the lockout is tied to the address.
            Assert.Equal(HttpStatusCode.SeeOther, browser.Login("guest", "guest123", clientIp: "192.0.2.16").StatusCode);
        }

        [Fact]
        public void LogoutSignsOut()
        {
            var browser = _site.Admin();
            var response = browser.Get("/account/logout");
            Assert.Equal(HttpStatusCode.SeeOther, response.StatusCode);
            Assert.Equal("/", response.Headers.Location.OriginalString);
            // After logout the index redirects again, so the sign-in cookie no longer works.
            Assert.Equal(HttpStatusCode.SeeOther, browser.Get("/").StatusCode);
        }

        [Fact]
        public void PendingAndDeniedPagesShow()
        {
            var browser = _site.Browser();
            Assert.Contains("needs to be approved", Browser.Text(browser.Get("/account/pending")));
            Assert.Contains("Access denied", Browser.Text(browser.Get("/account/denied")));
        }

        [Fact]
        public void ImagesAreServedByPartician()
        {
            // Writes a small file under the configured photos path, in folder 7 and size "Thumb",
            // for the image route to serve.
            var section = (ServiceConfigurationSection)ConfigurationManager.GetSection("service");
            var folder = Path.Combine(Path.GetFullPath(section.SystemPhotosPath), "7", "Thumb");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "beach.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            var browser = _site.Admin();

            // The route takes a size, then "folder,file", and maps to the same folder-and-size
            // path written above.
            var image = browser.Get("/image/Thumb/7,beach.jpg");
            Assert.Equal(HttpStatusCode.OK, image.StatusCode);
            Assert.Equal("image/jpeg", image.Content.Headers.ContentType.MediaType);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, image.Content.ReadAsByteArrayAsync().Result);
            // A file name containing ".." is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, browser.Get("/image/Thumb/7,..beach.jpg").StatusCode);
            // An unknown size gives 400, while a known size without the file gives 404.
            Assert.Equal(HttpStatusCode.BadRequest, browser.Get("/image/Huge/7,beach.jpg").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, browser.Get("/image/Small/7,beach.jpg").StatusCode);
            // An anonymous ajax request gets 401 instead of the login redirect.
            Assert.Equal(HttpStatusCode.Unauthorized, _site.Browser().Get("/image/Thumb/7,beach.jpg", ajax: true).StatusCode);
        }

        private class GuestDisabledBootstrapper : Bootstrapper
        {
            protected override void ConfigureApplicationContainer(TinyIoCContainer container)
            {
                base.ConfigureApplicationContainer(container);
                var configuration = new WebSiteConfiguration();
                configuration.Section.AllowGuestLogon = false;
                // Registered after the base call, so resolving IWebSiteConfiguration in this
                // container yields this instance, with guest sign-in switched off.
                container.Register<IWebSiteConfiguration>(configuration);
            }
        }
    }
}
