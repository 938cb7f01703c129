/*
 * Integration tests that drive the running site through a test browser and check its
 * database-backed API and account pages against the rows that Seed writes. Each test reads JSON
 * replies through Json and Field, which first assert the status code and then pull one named field
 * out of every item in a list. Most calls go out signed in as the admin. Some tests use fresh
 * browsers for other users, or use Reopen to keep only lasting cookies so that remember-me sign-in
 * can be checked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace CALLAREL.PhotoTag.Tests
{
    /// <summary>
    /// The site's jobs over the database (see Seed for the rows), signed in as the admin unless a
    /// test says otherwise.
    /// </summary>
    [Collection("Site")]
    public class SiteDataTests
    {
        /// <summary>
        /// Shared fixture for the "Site" collection, injected by xUnit; the collection also keeps
        /// these tests from running in parallel with WebSiteTests.
        /// </summary>
        private readonly Site _site;
        /// <summary>
        /// A browser already signed in as the admin, used by every helper that reads data.
        /// </summary>
        private readonly Browser _admin;

        /// <summary>
        /// xUnit builds a new instance for each test, so Seed.Run runs before every test and each
        /// test starts from the seeded rows.
        /// </summary>
        public SiteDataTests(Site site)
        {
            Seed.Run();
            _site = site;
            _admin = site.Admin();
        }

        /// <summary>
        /// Asserts the status first, so a wrong code fails here instead of as a parse error; pass
        /// another status when a test expects an error reply that still has a JSON body.
        /// </summary>
        private static dynamic Json(HttpResponseMessage response, HttpStatusCode status = HttpStatusCode.OK)
        {
            Assert.Equal(status, response.StatusCode);
            return Browser.Json(response);
        }

        /// <summary>
        /// Expects the parsed JSON list to be an object array of string-keyed dictionaries, and
        /// throws InvalidCastException for any other shape; the result is lazy and keeps the list's
        /// order.
        /// </summary>
        private static IEnumerable<object> Field(dynamic list, string name)
        {
            return ((object[])list).Select(item => ((Dictionary<string, object>)item)[name]);
        }

        /// <summary>
        /// Reads the "photoId" of each item in the reply's "data" list, in the order the server
        /// sent them.
        /// </summary>
        private int[] PhotoIds(string path)
        {
            IEnumerable<object> ids = Field(Json(_admin.Get(path))["data"], "photoId");
            return ids.Cast<int>().ToArray();
        }

        /// <summary>
        /// Reads the "name" of each item in the reply's "data" list, in the order the server sent
        /// them.
        /// </summary>
        private string[] TagNames(string path)
        {
            IEnumerable<object> names = Field(Json(_admin.Get(path))["data"], "name");
            return names.Cast<string>().ToArray();
        }

        /// <summary>
        /// The same browser closed and opened again: cookies without an expiry (the session's)
        /// are gone, the remember-me cookie stays.
        /// </summary>
        private Browser Reopen(Browser browser)
        {
            // A new browser starts with no cookies, so only the cookies copied below carry over.
            var reopened = _site.Browser();
            // A Cookie whose Expires is DateTime.MinValue has no expiry, so it is a session cookie
            // and is dropped; a dated cookie such as remember-me is kept.
            foreach (Cookie cookie in browser.Cookies.GetCookies(_site.BaseUri))
                if (cookie.Expires != System.DateTime.MinValue)
                    reopened.Cookies.Add(_site.BaseUri, cookie);
            return reopened;
        }

        private HttpResponseMessage Post(Browser browser, string path, object body) { return browser.Send("POST", path, body); }

        private HttpResponseMessage Put(Browser browser, string path, object body) { return browser.Send("PUT", path, body); }

        [Fact]
        public void StatsCountWebReadyPhotos()
        {
            // Three seeded photos count as web-ready, and the same three are used by the paging
            // and search tests below.
            Assert.Equal(3, Json(_admin.Get("/api/stats"))["photoCount"]);
        }

        [Fact]
        public void UserIsTheSignedInUser()
        {
            var user = Json(_admin.Get("/api/user"));
            Assert.Equal("admin", user["userName"]);
            Assert.Equal(new object[] { "Admin" }, user["claims"]);
        }

        [Fact]
        public void StoredUsersSignInUnlessDisabledAndAreSentToChangeTheirPassword()
        {
            // An enabled user goes to "/", a pending one gets the approval message on the login
            // page, and one due for a new password is redirected to the change page.
            Assert.Equal("/", _site.Browser().Login("jsmith", Seed.Password).Headers.Location.OriginalString);
            Assert.Contains("needs to be approved by the Admin", Browser.Text(_site.Browser().Login("pending", Seed.Password)));
            Assert.Equal("/account/changePassword", _site.Browser().Login("newbie", Seed.Password).Headers.Location.OriginalString);
        }

        [Fact]
        public void StoredUserIsLockedOutAfterRepeatedFailures()
        {
            var browser = _site.Browser();
            // Runs four times (i = 1 to 4), and each wrong attempt still gets the plain error
            // message.
            for (int i = 1; i < 5; i++)
                Assert.Contains("User name/password is incorrect.", Browser.Text(browser.Login("jsmith", "wrong", clientIp: "192.0.2.40")));

            // The fifth failure from the same address switches to the lockout message.
            Assert.Contains("Login attempts exceeded.", Browser.Text(browser.Login("jsmith", "wrong", clientIp: "192.0.2.40")));
            // Once locked out, even the right password is refused from that address.
            Assert.Contains("Login attempts exceeded.", Browser.Text(browser.Login("jsmith", Seed.Password, clientIp: "192.0.2.40")));
        }

        [Fact]
        public void OwnPasswordChangesOnTheAccountPage()
        {
            var browser = _site.Browser();
            browser.Login("newbie", Seed.Password);
            Assert.Contains("New password", Browser.Text(browser.Get("/account/changePassword")));

            // A wrong current password gets the page back with an error and no redirect.
            var wrong = Post(browser, "/account/changePassword", new Dictionary<string, string> { { "CurrentPassword", "nope" }, { "NewPassword", "fresh1" } });
            Assert.Contains("Incorrect password", Browser.Text(wrong));

            var right = Post(browser, "/account/changePassword", new Dictionary<string, string> { { "CurrentPassword", Seed.Password }, { "NewPassword", "fresh1" } });
            Assert.Equal("/", right.Headers.Location.OriginalString);
            // A fresh browser proves the new password is the one stored.
            Assert.Equal("/", _site.Browser().Login("newbie", "fresh1").Headers.Location.OriginalString);

            // Signs in again with remember-me; after Reopen only the lasting cookie is left, and
            // the change below must still be allowed with it alone.
            browser.Login("newbie", "fresh1", rememberMe: true);
            var again = Post(Reopen(browser), "/account/changePassword", new Dictionary<string, string> { { "CurrentPassword", "fresh1" }, { "NewPassword", "fresh2" } });
            Assert.Equal("/", again.Headers.Location.OriginalString);
        }

        [Fact]
        public void AdminsListSearchAndReadUsers()
        {
            // Four users are seeded, and this count runs before the extra user is added.
            Assert.Equal(4, Json(_admin.Get("/api/users"))["totalHits"]);
            // Adds a user with only some fields set before the search, and the search below must
            // still return exactly one match.
            Json(Post(_admin, "/api/users", new { UserId = "nomail", Password = "pw9", FirstName = "No", Provider = "ePhotoBox", Enabled = true }));
            Assert.Equal(new object[] { "mdoe" }, Field(Json(_admin.Get("/api/users/search/google"))["data"], "userId"));
            var mary = Json(_admin.Get("/api/users/2"))["data"];
            // The password comes back masked, never as the stored value.
            Assert.Equal(new object[] { "Mary", "Google", "********" }, new[] { mary["firstName"], mary["provider"], mary["password"] });

            // A non-numeric id and id 0 are both rejected as bad requests, while a well-formed id
            // with no row gives 404.
            Assert.Equal(HttpStatusCode.BadRequest, _admin.Get("/api/users/abc").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, _admin.Get("/api/users/0").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, _admin.Get("/api/users/99").StatusCode);

            var guest = _site.Browser();
            guest.Login("guest", "guest123");
            // A signed-in user without the admin claim gets 403 on an ajax request.
            Assert.Equal(HttpStatusCode.Forbidden, guest.Get("/api/users", ajax: true).StatusCode);
        }

        [Fact]
        public void AdminsCreateUpdateAndDeleteUsers()
        {
            // A body without the required fields is refused with 400, and the total below shows no
            // user was added.
            var unconverted = Json(Post(_admin, "/api/users", new { UserId = "bad", Password = "x" }), HttpStatusCode.BadRequest);
            Assert.Contains("not set to an instance of an object", (string)unconverted["message"]);
            Assert.Equal(4, Json(_admin.Get("/api/users"))["totalHits"]);

            var created = Json(Post(_admin, "/api/users", new { UserId = "kim", Password = "kimpass", FirstName = "Kim", LastName = "Lee", Email = "kim@example.com", Provider = "ePhotoBox", Enabled = true }));
            // On success "data" holds the new user's id.
            int id = created["data"];
            Assert.Equal("/", _site.Browser().Login("kim", "kimpass").Headers.Location.OriginalString);

            // Sends only some fields with the Id, and the read below shows the first name changed.
            Json(Put(_admin, "/api/users", new { Id = id, FirstName = "Kimberly", LastName = "Lee", Enabled = true }));
            Assert.Equal("Kimberly", Json(_admin.Get("/api/users/" + id))["data"]["firstName"]);

            // After the delete, reading the same id gives 404.
            Json(_admin.Send("DELETE", "/api/users/" + id));
            Assert.Equal(HttpStatusCode.NotFound, _admin.Get("/api/users/" + id).StatusCode);
        }

        [Fact]
        public void PasswordsAreResetByAdminsOrChangedByTheirOwners()
        {
            // An admin resets a password by Id alone, with no current password.
            var reset = Json(Post(_admin, "/api/users/changePassword", new { Id = 1, NewPassword = "reset1" }));
            Assert.True(reset["success"], (string)reset["message"]);

            var owner = _site.Browser();
            Assert.Equal("/", owner.Login("jsmith", "reset1").Headers.Location.OriginalString);
            // The owner must give the current password, and a wrong one comes back as success
            // false with a message, not as an error status.
            var wrong = Json(Post(owner, "/api/users/changePassword", new { CurrentPassword = "nope", NewPassword = "mine1" }));
            Assert.Equal(new object[] { false, "Incorrect password" }, new[] { wrong["success"], wrong["message"] });
            owner.Login("jsmith", "reset1", rememberMe: true);
            // The change is also allowed when the only sign-in left is the remember-me cookie.
            Assert.True(Json(Post(Reopen(owner), "/api/users/changePassword", new { CurrentPassword = "reset1", NewPassword = "mine1" }))["success"]);
            // A new password equal to the current one is refused.
            var same = Json(Post(owner, "/api/users/changePassword", new { CurrentPassword = "mine1", NewPassword = "mine1" }));
            Assert.Equal(new object[] { false, "Password cannot be the same as previous password." }, new[] { same["success"], same["message"] });
            Assert.Equal("/", _site.Browser().Login("jsmith", "mine1").Headers.Location.OriginalString);
        }

        [Fact]
        public void PhotosListOnlyWebReadyPhotosNewestFirst()
        {
            // With photos 3, 2, 1 newest first, start=2 and count=2 returns the second and third
            // entries, 2 and 1, while totalHits still counts all three.
            var page = Json(_admin.Get("/api/photos?start=2&count=2"));
            Assert.Equal(3, page["totalHits"]);
            Assert.Equal(new object[] { 2, 1 }, Field(page["data"], "photoId"));
        }

        [Fact]
        public void PhotoIsReadWithItsTags()
        {
            var photo = Json(_admin.Get("/api/photos/1"))["data"];
            Assert.Equal("1,p20140110.jpg", photo["metadata"]);
            // Photo 1's tags come back in the order Beach, Sunset.
            Assert.Equal(new object[] { "Beach", "Sunset" }, Field(photo["tags"], "name"));

            Assert.Equal(HttpStatusCode.BadRequest, _admin.Get("/api/photos/abc").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, _admin.Get("/api/photos/99").StatusCode);
        }

        [Fact]
        public void PhotoTagsAreReadAndApplied()
        {
            Assert.Equal(new[] { "Beach" }, TagNames("/api/photos/2/tags"));
            // The PUT answers 202, and the next read shows Beach kept alongside the new tag, so
            // the sent list is added rather than swapped in; the names are sorted because their
            // order is not fixed.
            Assert.Equal(HttpStatusCode.Accepted, Put(_admin, "/api/photos/2/tags", new[] { new { Id = 3, Name = "Family Dog" } }).StatusCode);
            Assert.Equal(new[] { "Beach", "Family Dog" }, TagNames("/api/photos/2/tags").OrderBy(n => n));
        }

        [Fact]
        public void SearchesByAnyAllExactDateAndBlank()
        {
            // Without a type, any keyword matches: "beach" or "dog" finds all three photos, newest
            // first.
            Assert.Equal(new[] { 3, 2, 1 }, PhotoIds("/api/photos/search/?keywords=beach%20dog"));
            // With type=All, every word must match, and only photo 1 has both Beach and Sunset.
            Assert.Equal(new[] { 1 }, PhotoIds("/api/photos/search/?keywords=beach%20sunset&type=All"));
            Assert.Equal(new[] { 3 }, PhotoIds("/api/photos/search/?keywords=the%20dog&type=All"));
            // A quoted phrase is matched as one term.
            Assert.Equal(new[] { 3 }, PhotoIds("/api/photos/search/?keywords=%22family%20dog%22"));
            // Keywords of the form month/year are read as a date search, and "1/2014-3/2014" finds
            // photos 2 and 1, while "2/2014" alone finds none.
            Assert.Equal(new[] { 2, 1 }, PhotoIds("/api/photos/search/?keywords=1/2014-3/2014"));
            Assert.Empty(PhotoIds("/api/photos/search/?keywords=2/2014"));
            Assert.Equal(new[] { 2, 1 }, PhotoIds("/api/photos/search/?keywords=1/2014-3/2014-2015"));
            // Blank keywords list every ready photo, paged like /api/photos.
            Assert.Equal(new[] { 2, 1 }, PhotoIds("/api/photos/search/?keywords=&start=2&count=2"));
            // An unknown search type gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, _admin.Get("/api/photos/search/?keywords=x&type=Fuzzy").StatusCode);
        }

        [Fact]
        public void TagsAreCreatedReadRenamedAndDeleted()
        {
            // The new tag's id comes back in "data", and the list below shows it after the three
            // seeded tags.
            int id = Json(Post(_admin, "/api/tags/", new { Name = "The Mountain" }))["data"];
            Assert.Equal(new[] { "Beach", "Sunset", "Family Dog", "The Mountain" }, TagNames("/api/tags/"));

            Json(Put(_admin, "/api/tags/", new { Id = id, Name = "Hills" }));
            // Deleting tag 3 removes Family Dog, leaving the renamed tag last.
            Json(_admin.Send("DELETE", "/api/tags/3"));
            Assert.Equal(new[] { "Beach", "Sunset", "Hills" }, TagNames("/api/tags/"));
        }

        [Fact]
        public void TagCloudAndSearchCountReadyPhotos()
        {
            var cloud = Json(_admin.Get("/api/tags/cloud"))["photoTagEntities"];
            // Cloud entries come back sorted by name, each with its count of ready photos: Beach
            // on two, Family Dog and Sunset on one each.
            Assert.Equal(new object[] { "Beach", "Family Dog", "Sunset" }, Field(cloud, "name"));
            Assert.Equal(new object[] { 2, 1, 1 }, Field(cloud, "count"));
            Assert.Equal(new object[] { "Family Dog" }, Field(Json(_admin.Get("/api/tags/search/dog"))["photoTagEntities"], "name"));
        }

        [Fact]
        public void TagIsCopiedUnderANewName()
        {
            // The copy gets a new name but the same photos as tag 1, as the search for "shore"
            // shows.
            var copy = Json(Post(_admin, "/api/tags/copier", new { SourceTagId = 1, NewTagName = "The Shore" }))["data"];
            Assert.Equal("The Shore", copy["name"]);
            Assert.Equal(new[] { 2, 1 }, PhotoIds("/api/photos/search/?keywords=shore"));
            // A copy request without a new name gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, Post(_admin, "/api/tags/copier", new { SourceTagId = 1 }).StatusCode);
        }

        [Fact]
        public void TagsAreMergedIntoTheFirst()
        {
            // Tags 1, 2 and 3 are merged into tag 1, and the count 4 is 2 + 1 + 1, the counts of
            // Beach, Sunset and Family Dog from the cloud test.
            var merged = Json(Put(_admin, "/api/tags/merger", new { SourceTagIds = new[] { 1, 2, 3 }, NewTagName = "Coast" }))["data"];
            Assert.Equal(new object[] { 1, "Coast", 4 }, new[] { merged["id"], merged["name"], merged["count"] });
            Assert.Equal(new[] { "Coast" }, TagNames("/api/tags/"));
            // A merge with only one source tag gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, Put(_admin, "/api/tags/merger", new { SourceTagIds = new[] { 1 }, NewTagName = "X" }).StatusCode);
        }

        [Fact]
        public void TaggerReadsAndUpdatesTagsOfSeveralPhotos()
        {
            // For photos 1 and 2, Beach is on both, so appliesToAll is true; Sunset is only on
            // photo 1, so it is false.
            var states = Json(_admin.Get("/api/tags/tagger?photoIds=1,2"))["tags"];
            Assert.Equal(new object[] { "Beach", "Sunset" }, Field(states, "name"));
            Assert.Equal(new object[] { true, false }, Field(states, "appliesToAll"));

            // Id 0 with a name creates a tag and applies it to both photos, while Id 2 unchecked
            // removes Sunset from them.
            var update = new { PhotoIds = new[] { 1, 2 }, Tags = new object[] { new { Id = 0, Name = "Holiday", Checked = true }, new { Id = 2, Checked = false } } };
            Assert.Equal(HttpStatusCode.Accepted, Put(_admin, "/api/tags/tagger", update).StatusCode);
            Assert.Equal(new object[] { "Beach", "Holiday" }, Field(Json(_admin.Get("/api/tags/tagger?photoIds=1,2"))["tags"], "name"));
            // Photo ids that do not parse as numbers give 400.
            Assert.Equal(HttpStatusCode.BadRequest, _admin.Get("/api/tags/tagger?photoIds=x").StatusCode);
        }

        [Fact]
        public void SampleBatchUpdateIsSent()
        {
            Assert.Equal(new object[] { 1, 2, 3 }, Json(_admin.Get("/api/test"))["photoIds"]);
        }
    }
}
