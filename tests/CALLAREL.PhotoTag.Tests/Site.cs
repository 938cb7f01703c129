/*
 * Runs the real site in process on a loopback port, so tests can drive it over HTTP. Site is an
 * xUnit collection fixture: it starts one host for every test in the "Site" collection and stops
 * it when the collection ends. Each Browser holds its own cookies, so one test can keep several
 * signed-in or anonymous clients apart. Redirects are not followed, so tests see the 303 responses
 * and the cookies set with them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Web.Script.Serialization;
using CALLAREL.PhotoTag.WebSite;
using Nancy.Hosting.Self;
using Xunit;

namespace CALLAREL.PhotoTag.Tests
{
    /// <summary>
    /// The site as the start command runs it: the real Bootstrapper on a free loopback port.
    /// </summary>
    public class Site : IDisposable
    {
        private readonly NancyHost _host;

        public Site() : this(new Bootstrapper()) { }

        internal Site(Bootstrapper bootstrapper)
        {
            // Port 0 makes the operating system pick a free port. The listener is stopped before
            // NancyHost binds that port with the same address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BaseUri = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
            listener.Stop();
            _host = new NancyHost(bootstrapper, BaseUri);
            _host.Start();
        }

        public Uri BaseUri { get; private set; }

        public Browser Browser() { return new Browser(BaseUri); }

        /// <summary>
        /// A browser signed in as the configured admin (admin / admin123).
        /// </summary>
        public Browser Admin()
        {
            var browser = Browser();
            // A successful sign-in answers 303 See Other. The cookies it sets stay in this
            // browser's container for its later requests.
            Assert.Equal(HttpStatusCode.SeeOther, browser.Login("admin", "admin123").StatusCode);
            return browser;
        }

        public void Dispose() { _host.Stop(); }
    }

    /// <summary>
    /// Test classes marked with [Collection("Site")] share the one Site instance.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site> { }

    /// <summary>
    /// One client with its own cookies; redirects are not followed.
    /// </summary>
    public class Browser
    {
        private readonly HttpClient _client;

        public Browser(Uri baseUri)
        {
            Cookies = new CookieContainer();
            // With AllowAutoRedirect off, a 303 is returned to the test as it is, not replaced by
            // the page it points to.
            _client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = baseUri };
        }

        public CookieContainer Cookies { get; private set; }

        /// <summary>
        /// Sends a request; a body is sent as JSON unless it is a form (a string dictionary).
        /// Ajax requests carry X-Requested-With, as the site's own scripts send it.
        /// </summary>
        public HttpResponseMessage Send(string method, string path, object body = null, bool ajax = false, string userAgent = null, string clientIp = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), path);
            // A string dictionary is sent as a form post, and any other non-null body as JSON. A
            // null body sends no content.
            if (body is IDictionary<string, string>)
                request.Content = new FormUrlEncodedContent((IDictionary<string, string>)body);
            else if (body != null)
                request.Content = new StringContent(new JavaScriptSerializer().Serialize(body), Encoding.UTF8, "application/json");
            if (ajax)
                request.Headers.Add("X-Requested-With", "XMLHttpRequest");
            if (userAgent != null)
                request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
            if (clientIp != null)
                request.Headers.Add("X-Forwarded-For", clientIp);
            // Blocking on Result keeps every helper synchronous for the tests.
            return _client.SendAsync(request).Result;
        }

        public HttpResponseMessage Get(string path, bool ajax = false, string userAgent = null)
        {
            return Send("GET", path, null, ajax, userAgent);
        }

        public HttpResponseMessage Login(string userName, string password, bool rememberMe = false, string clientIp = null)
        {
            // These are the field names the login form posts. RememberMe is only sent when true,
            // as an unticked checkbox sends nothing.
            var form = new Dictionary<string, string> { { "Username", userName }, { "Password", password } };
            if (rememberMe)
                form["RememberMe"] = "true";
            return Send("POST", "/account/login", form, clientIp: clientIp);
        }

        public static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        public static dynamic Json(HttpResponseMessage response)
        {
            // DeserializeObject turns JSON objects into Dictionary<string, object> and arrays into
            // object[], so callers read the result with indexers, not member names.
            return new JavaScriptSerializer().DeserializeObject(Text(response));
        }
    }
}
