/*
 * Resets the test database and rebuilds a fixed library of tags, one directory, photos and users.
 * Each group is saved in its own step and in a set order, so that after the reset restarts keys
 * the rows get the ids the summary lists. DataTests runs this before every test and relies on
 * those ids and values. The assembly attribute below turns off parallel test runs, because every
 * test uses this one database.
 */
using System;
using CALLAREL.Cryptography;
using CALLAREL.PhotoTag.Data;
using CALLAREL.PhotoTag.Domain;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALLAREL.PhotoTag.Tests
{
    /// <summary>
    /// Empties the database and fills it with a small known library. Keys restart at 1, so:
    /// tags 1 Beach, 2 Sunset, 3 Family Dog; photos 1 (2014-01-10: Beach, Sunset), 2 (2014-03-05:
    /// Beach), 3 (2015-06-01: Family Dog), 4 (2014-02-01, not web-ready: Beach); users 1 jsmith
    /// (native), 2 mdoe (Google, admin), 3 pending (disabled), 4 newbie (must change password),
    /// each with the password "secret1".
    /// </summary>
    public static class Seed
    {
        /// <summary>
        /// Each seeded user gets this password, so tests can sign in as any of them.
        /// </summary>
        public const string Password = "secret1";

        public static void Run()
        {
            using (var context = new PhotoTagEntities())
            {
                context.ResetDatabase();

                var beach = new Tag { TagName = "Beach", TagSearchName = "Beach" };
                var sunset = new Tag { TagName = "Sunset", TagSearchName = "Sunset" };
                var dog = new Tag { TagName = "Family Dog", TagSearchName = "Family Dog" };
                context.Tags.Add(beach);
                context.Tags.Add(sunset);
                context.Tags.Add(dog);
                // The tags are stored before any photo refers to them.
                context.SaveChanges();

                var directory = new Directory { Path = "/photos/2014", State = (int)DirectoryProcessState.Ready };
                context.Directories.Add(directory);
                // This is the only directory, so its key is 1, which DataTests filters on.
                context.SaveChanges();

                // Each AddPhoto call saves on its own, so photo ids follow the call order. Photo 4
                // is dated before photo 2 but still gets id 4.
                AddPhoto(context, directory, new DateTime(2014, 1, 10), true, 1, beach, sunset);
                AddPhoto(context, directory, new DateTime(2014, 3, 5), true, 1, beach);
                AddPhoto(context, directory, new DateTime(2015, 6, 1), true, 2, dog);
                AddPhoto(context, directory, new DateTime(2014, 2, 1), false, 2, beach);

                AddUser(context, "jsmith", "John", "Smith", AuthOrgin.Native, admin: false, enabled: true, changePassword: false);
                AddUser(context, "mdoe", "Mary", "Doe", AuthOrgin.Google, admin: true, enabled: true, changePassword: false);
                AddUser(context, "pending", "Pat", "Ending", AuthOrgin.Native, admin: false, enabled: false, changePassword: false);
                AddUser(context, "newbie", "Nina", "Ewbie", AuthOrgin.Native, admin: false, enabled: true, changePassword: true);
            }
        }

        private static void AddPhoto(PhotoTagEntities context, Directory directory, DateTime taken, bool ready, int partician, params Tag[] tags)
        {
            var photo = new Photo
            {
                DateTaken = taken, WebFilesReady = ready, WebFileDirectory = partician, WebFile = "p" + taken.ToString("yyyyMMdd") + ".jpg",
                ImageWidth = 640, ImageHeight = 480, PhotoFileSize = 1000, Created = DateTime.Now
            };
            foreach (var tag in tags)
                photo.Tags.Add(tag);
            // Each photo gets one file record in the shared directory, so the directory holds four
            // files.
            photo.PhotoFiles.Add(new PhotoFile { Directory = directory, FileName = photo.WebFile });
            context.Photos.Add(photo);
            context.SaveChanges();
        }

        private static void AddUser(PhotoTagEntities context, string userId, string first, string last, AuthOrgin orgin, bool admin, bool enabled, bool changePassword)
        {
            context.AppUsers.Add(new AppUser
            {
                UserId = userId, FirstName = first, LastName = last, Email = userId + "@example.com", Orgin = (int)orgin,
                Admin = admin, Enabled = enabled, ChangePassword = changePassword,
                WebUserId = Guid.NewGuid(), Password = PasswordHash.CreateHash(Password)
            });
            // Saving each user on its own gives keys 1 to 4 in call order.
            context.SaveChanges();
        }
    }
}
