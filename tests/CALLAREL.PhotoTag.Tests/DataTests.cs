using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Validation;
using System.Linq;
using CALLAREL.PhotoTag.Data;
using CALLAREL.PhotoTag.Data.Helpers;
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;
using CALLAREL.PhotoTag.WebSite.Infrastructure;
using Xunit;

namespace CALLAREL.PhotoTag.Tests
{
    /// <summary>
    /// The data library against the database, through the repositories as their callers build
    /// them.
    /// </summary>
    public class DataTests
    {
        /// <summary>
        /// xUnit creates a new instance of this class for each test, so every test starts from the
        /// library that Seed describes, even after another test has reset the database or added
        /// rows.
        /// </summary>
        public DataTests() { Seed.Run(); }

        /// <summary>
        /// A context on the configured server, but on a database that does not exist.
        /// </summary>
        private static PhotoTagEntities Unreachable()
        {
            // Only the database name changes, so the server and credentials still work and the
            // open fails on the missing database. If the configured string does not contain
            // exactly "Database=phototag", nothing is replaced, and the tests below that expect
            // NoErrors to be false would reach the real database.
            return new PhotoTagEntities(ConfigurationManager.ConnectionStrings["PhotoTagEntities"].ConnectionString.Replace("Database=phototag", "Database=missing"));
        }

        [Fact]
        public void SystemVariablesAreStoredAsText()
        {
            var repository = new SystemVariableRepository();
            // Nothing is stored for the variable yet, so GetVariable returns the default passed
            // in, 7.
            Assert.Equal(7, repository.GetVariable(SystemVariableType.CurrentPartician, 7));
            Assert.True(repository.SetVariable(SystemVariableType.CurrentPartician, 3));
            // After 3 has been stored, writing the string "3" returns false. A new repository then
            // reads the value back as the int 3.
            Assert.False(repository.SetVariable(SystemVariableType.CurrentPartician, "3"));
            Assert.Equal(3, new SystemVariableRepository().GetVariable(SystemVariableType.CurrentPartician, 0));
        }

        [Fact]
        public void ParticianCountsIncludeUnreadyPhotos()
        {
            var result = new PhotoRepository().GetParticianPhotoCounts();
            // Seed puts photos 1 and 2 in partician 1, and photos 3 and 4 in partician 2. "2:2"
            // only holds because photo 4 counts even though it is not web-ready.
            Assert.Equal(new[] { "1:2", "2:2" }, result.PhotoTagEntities.Select(s => s.Partician + ":" + s.PhotoCount));
        }

        [Fact]
        public void UnitOfWorkSavesAllActionsOrNone()
        {
            var shared = new UnitOfWork();
            shared.AddAction(new Tag { TagName = "Lake", TagSearchName = "Lake" }, DataActions.Add);
            shared.AddAction(new Tag { TagName = "River", TagSearchName = "River" }, DataActions.Add);
            shared.Save();

            // Tag 999 is not in the seed, which has tags 1 to 3, so the delete fails. Because the
            // whole unit must fail, the "Sea" add queued before it must not be stored either.
            var discrete = new UnitOfWork(true, true);
            discrete.AddAction(new Tag { TagName = "Sea", TagSearchName = "Sea" }, DataActions.Add);
            discrete.AddAction(new Tag { TagId = 999, TagName = "Gone" }, DataActions.Delete);
            Assert.Throws<RepositoryException>(() => discrete.Save());

            var names = new TagRepository().GetAll().PhotoTagEntities.Select(t => t.TagName).ToList();
            Assert.Contains("Lake", names);
            Assert.Contains("River", names);
            Assert.DoesNotContain("Sea", names);

            var validating = new UnitOfWork(true, true);
            // A sysdiagram with only principal_id set fails Entity Framework validation. The
            // repository wraps that failure, and the original exception is kept as InnerException.
            validating.AddAction(new sysdiagram { principal_id = 1 }, DataActions.Add);
            Assert.IsType<DbEntityValidationException>(Assert.Throws<RepositoryException>(() => validating.Save()).InnerException);
        }

        [Fact]
        public void RepositoriesPageIncludeAndFindByProvider()
        {
            // Sorted by name ascending, the tags are Beach, Family Dog, Sunset. StartRecord 2 with
            // TakeCount 1 gives "Family Dog", so StartRecord counts from 1. TotalItemCount still
            // counts all 3 tags.
            var page = new TagRepository().GetAll(new PagingCriteria { StartRecord = 2, TakeCount = 1, SortBy = "TagName", SortDirection = "ASC" });
            Assert.Equal(3, page.TotalItemCount);
            Assert.Equal("Family Dog", page.PhotoTagEntities.Single().TagName);

            var photo = new PhotoRepository().Single(p => p.PhotoId == 1, "Tags");
            // The included tags are sorted before comparing, because the order in which they load
            // is not fixed.
            Assert.Equal(new[] { "Beach", "Sunset" }, photo.Entity.Tags.Select(t => t.TagName).OrderBy(n => n));
            // Photo 1 has Beach and Sunset and photo 3 has Family Dog, so the filter matches all 3
            // tags, each once.
            Assert.Equal(3, new TagRepository().Find(t => t.Photos.Any(p => p.PhotoId == 1 || p.PhotoId == 3), "Photos").PhotoTagEntities.Count());

            var users = new AppUserRepository();
            Assert.Equal("Mary", users.GetOAuthUser("google", "mdoe").Entity.FirstName);
            // mdoe was seeded with the Google origin, so asking for the "Native" origin finds no
            // user. The lowercase "google" above matches.
            Assert.False(users.GetOAuthUser("Native", "mdoe").HasValue);

            Assert.Equal("/photos/2014", new DirectoryRepository().GetAll("PhotoFiles").PhotoTagEntities.Single().Path);
            // All four seeded photos have their file in the one directory, whose key is 1 after
            // the reset.
            Assert.Equal(4, new PhotoFileRepository().Find(f => f.DirectoryId == 1).PhotoTagEntities.Count());

            // A blank search leaves out photo 4, which is not web-ready. For photos 3, 2 and 1,
            // date taken and id both descend, so this order does not show which of the two the
            // search sorts by.
            Assert.Equal(new[] { 3, 2, 1 }, new PhotoRepository().SearchPhotos("").PhotoTagEntities.Select(p => p.PhotoId));
            Assert.Equal(new[] { 2, 1 }, new PhotoRepository().SearchPhotos("Beach", SearchType.Exact).PhotoTagEntities.Select(p => p.PhotoId));

            // The manager is disposed without the Add being saved, so the count below stays at the
            // seeded 3.
            using (var manager = new WebRepositoryManager(null))
                manager.GetRepository<TagRepository, Tag>(false, true, false).Add(new Tag { TagName = "Unsaved" });
            Assert.Equal(3, new TagRepository().GetRecordCount());
            // A context that cannot connect is reported as a result with NoErrors false, not as an
            // exception.
            Assert.False(new TagRepository(Unreachable(), false).GetTagStats().NoErrors);
        }

        [Fact]
        public void DatabaseConnectsResetsAndTakesALockingScheme()
        {
            Assert.True(Repository<Tag>.TestDatabaseConnection(true));
            using (var context = new PhotoTagEntities(false, false, DatabaseLockingScheme.READ_COMMITTED))
            {
                // The count is 4 because it includes photo 4, which is not web-ready.
                Assert.Equal(4, context.Photos.Count());
                context.ResetDatabase();
                // After the reset, all three tables are empty. The next test's constructor seeds
                // them again.
                Assert.Equal(0, context.Photos.Count() + context.Tags.Count() + context.AppUsers.Count());
            }
        }

        [Fact]
        public void CopyAndMergeOfAMissingTagFail()
        {
            var repository = new TagRepository();
            var copy = repository.CopyTag(new Tag { TagId = 99 }, new Tag { TagName = "X" });
            Assert.False(copy.NoErrors);
            Assert.Equal("Source tag not found Id: 99", copy.Message);

            // The first argument of MergeTags is the target, so the missing id 99 is reported as
            // the target tag.
            var merged = repository.MergeTags(new Tag { TagId = 99 }, new List<int> { 1 });
            Assert.False(merged.NoErrors);
            Assert.Equal("Target tag not found Id: 99", merged.Message);
        }

        [Fact]
        public void SearchUsersMatchesFlagsAndBlankFindsEveryone()
        {
            var repository = new AppUserRepository();
            // "!Admin" leaves out mdoe, the only admin, and keeps the disabled user and the user
            // who must change password. The result is in UserId order, not key order (jsmith 1,
            // newbie 4, pending 3).
            Assert.Equal(new[] { "jsmith", "newbie", "pending" }, repository.SearchUsers("!Admin").PhotoTagEntities.Select(u => u.UserId));
            // With no argument, every seeded user is returned.
            Assert.Equal(4, repository.SearchUsers().PhotoTagEntities.Count());
            Assert.False(new AppUserRepository(Unreachable(), false).SearchUsers("doe").NoErrors);
        }
    }
}
