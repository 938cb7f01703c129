using System;
using System.Collections.Generic;
using System.Linq;
using CALLAREL.PhotoTag.Data;
using CALLAREL.PhotoTag.Data.Helpers;
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;
using Xunit;

namespace CALLAREL.PhotoTag.Tests
{
    /// <summary>
    /// The data library against the database, through the repositories as their callers build
    /// them.
    /// </summary>
    public class DataTests
    {
        public DataTests() { Seed.Run(); }

        private static int[] Ids(RepositoryResultList<Photo> result)
        {
            Assert.True(result.NoErrors, result.Message);
            return result.PhotoTagEntities.Select(p => p.PhotoId).ToArray();
        }

        [Fact]
        public void SystemVariablesAreStoredAsText()
        {
            var repository = new SystemVariableRepository();
            Assert.Equal(7, repository.GetVariable(SystemVariableType.CurrentPartician, 7));
            Assert.True(repository.SetVariable(SystemVariableType.CurrentPartician, 3));
            Assert.False(repository.SetVariable(SystemVariableType.CurrentPartician, "3"));
            Assert.Equal(3, new SystemVariableRepository().GetVariable(SystemVariableType.CurrentPartician, 0));
        }

        [Fact]
        public void ParticianCountsIncludeUnreadyPhotos()
        {
            var result = new PhotoRepository().GetParticianPhotoCounts();
            Assert.Equal(new[] { "1:2", "2:2" }, result.PhotoTagEntities.Select(s => s.Partician + ":" + s.PhotoCount));
        }

        [Fact]
        public void UnitOfWorkSavesAllActionsOrNone()
        {
            var shared = new UnitOfWork();
            shared.AddAction(new Tag { TagName = "Lake", TagSearchName = "Lake" }, DataActions.Add);
            shared.AddAction(new Tag { TagName = "River", TagSearchName = "River" }, DataActions.Add);
            shared.Save();

            var discrete = new UnitOfWork(true, true);
            discrete.AddAction(new Tag { TagName = "Sea", TagSearchName = "Sea" }, DataActions.Add);
            discrete.AddAction(new Tag { TagId = 999, TagName = "Gone" }, DataActions.Delete);
            Assert.Throws<RepositoryException>(() => discrete.Save());

            var names = new TagRepository().GetAll().PhotoTagEntities.Select(t => t.TagName).ToList();
            Assert.Contains("Lake", names);
            Assert.Contains("River", names);
            Assert.DoesNotContain("Sea", names);
        }

        [Fact]
        public void RepositoriesPageIncludeAndFindByProvider()
        {
            var page = new TagRepository().GetAll(new PagingCriteria { StartRecord = 2, TakeCount = 1, SortBy = "TagName", SortDirection = "ASC" });
            Assert.Equal(3, page.TotalItemCount);
            Assert.Equal("Family Dog", page.PhotoTagEntities.Single().TagName);

            var photo = new PhotoRepository().Single(p => p.PhotoId == 1, "Tags");
            Assert.Equal(new[] { "Beach", "Sunset" }, photo.Entity.Tags.Select(t => t.TagName).OrderBy(n => n));
            Assert.Equal(3, new TagRepository().Find(t => t.Photos.Any(p => p.PhotoId == 1 || p.PhotoId == 3), "Photos").PhotoTagEntities.Count());

            var users = new AppUserRepository();
            Assert.Equal("Mary", users.GetOAuthUser("google", "mdoe").Entity.FirstName);
            Assert.False(users.GetOAuthUser("Native", "mdoe").HasValue);

            Assert.Equal("/photos/2014", new DirectoryRepository().GetAll("PhotoFiles").PhotoTagEntities.Single().Path);
            Assert.Equal(4, new PhotoFileRepository().Find(f => f.DirectoryId == 1).PhotoTagEntities.Count());
        }

        [Fact]
        public void DatabaseConnectsResetsAndTakesALockingScheme()
        {
            Assert.True(Repository<Tag>.TestDatabaseConnection(true));
            using (var context = new PhotoTagEntities(false, false, DatabaseLockingScheme.READ_COMMITTED))
            {
                Assert.Equal(4, context.Photos.Count());
                context.ResetDatabase();
                Assert.Equal(0, context.Photos.Count() + context.Tags.Count() + context.AppUsers.Count());
            }
        }

        [Fact]
        public void SearchAnyAndAllUseStoredFunctionsAndPageTheMatches()
        {
            var repository = new PhotoRepository();
            Assert.Equal(new[] { 3, 2, 1 }, Ids(repository.SearchPhotos("beach dog", SearchType.Any)));
            Assert.Equal(new[] { 1 }, Ids(repository.SearchPhotos("beach sunset", SearchType.All)));

            var page = repository.SearchPhotos("BEACH dog", new PagingCriteria { StartRecord = 2, TakeCount = 1 }, SearchType.Any);
            Assert.Equal(new[] { 2 }, Ids(page));
            Assert.Equal(3, page.TotalItemCount);
        }

        [Fact]
        public void NoiseWordsAreDroppedFromKeywords()
        {
            var repository = new PhotoRepository();
            Assert.Empty(Ids(repository.SearchPhotos("the dog", SearchType.All)));

            repository = new PhotoRepository { SearchNoiseWords = new HashSet<string> { "the" } };
            Assert.Equal(new[] { 3 }, Ids(repository.SearchPhotos("The dog", SearchType.All)));
        }

        [Fact]
        public void SearchExactDateAndBlankFindReadyPhotosNewestFirst()
        {
            var repository = new PhotoRepository();
            Assert.Equal(new[] { 3 }, Ids(repository.SearchPhotos("family dog", new PagingCriteria(), SearchType.Exact)));
            Assert.Equal(new[] { 1 }, Ids(repository.SearchPhotos("2014/01/01-2014/02/01", new PagingCriteria(), SearchType.Date)));

            var blank = repository.SearchPhotos("", new PagingCriteria { StartRecord = 1, TakeCount = 2 });
            Assert.Equal(new[] { 3, 2 }, Ids(blank));
            Assert.Equal(3, blank.TotalItemCount);
        }

        [Fact]
        public void TagStatsCountReadyPhotos()
        {
            var repository = new TagRepository();
            Assert.Equal(new[] { "Beach:2", "Family Dog:1", "Sunset:1" }, repository.GetTagStats().PhotoTagEntities.Select(s => s.Name + ":" + s.Count));
            Assert.Equal(new[] { "Sunset:1" }, repository.GetTagStats("sun").PhotoTagEntities.Select(s => s.Name + ":" + s.Count));
        }

        [Fact]
        public void CopyTagLinksTheCopyToTheSourcePhotos()
        {
            var repository = new TagRepository();
            var copy = repository.CopyTag(new Tag { TagId = 1 }, new Tag { TagName = "Shore", TagSearchName = "Shore" });
            Assert.True(copy.NoErrors, copy.Message);
            Assert.Equal("Shore", copy.Entity.TagName);
            Assert.Equal(new[] { 1, 2, 4 }, new TagRepository().Single(t => t.TagId == copy.Entity.TagId, "Photos").Entity.Photos.Select(p => p.PhotoId).OrderBy(i => i));

            var missing = repository.CopyTag(new Tag { TagId = 99 }, new Tag { TagName = "X" });
            Assert.False(missing.NoErrors);
            Assert.Equal("Source tag not found Id: 99", missing.Message);
        }

        [Fact]
        public void MergeTagsMovesLinksDeletesSourcesAndRenamesTarget()
        {
            var repository = new TagRepository();
            var merged = repository.MergeTags(new Tag { TagId = 1, TagName = "Coast", TagSearchName = "Coast" }, new List<int> { 2, 3 });
            Assert.True(merged.NoErrors, merged.Message);
            Assert.Equal(new object[] { "Coast", 1, 4 }, new object[] { merged.Entity.Name, merged.Entity.Id, merged.Entity.Count });
            Assert.Equal(new[] { "Coast" }, new TagRepository().GetAll().PhotoTagEntities.Select(t => t.TagName));

            var missing = repository.MergeTags(new Tag { TagId = 99 }, new List<int> { 1 });
            Assert.False(missing.NoErrors);
            Assert.Equal("Target tag not found Id: 99", missing.Message);
        }

        [Fact]
        public void UpdatePhotoTagsAddsAndRemovesLinks()
        {
            var result = new TagRepository().UpdatePhotoTags(new List<int> { 2, 3 }, new List<int> { 2 }, new List<int> { 1 });
            Assert.True(result.NoErrors, result.Message);

            var photos = new PhotoRepository().Find(p => p.PhotoId == 2 || p.PhotoId == 3, "Tags").PhotoTagEntities.OrderBy(p => p.PhotoId);
            Assert.Equal(new[] { "Sunset", "Family Dog,Sunset" }, photos.Select(p => string.Join(",", p.Tags.Select(t => t.TagName).OrderBy(n => n))));
        }

        [Fact]
        public void SearchUsersMatchesNamesProvidersAndFlags()
        {
            var repository = new AppUserRepository();
            Assert.Equal(new[] { "jsmith" }, repository.SearchUsers("smith").PhotoTagEntities.Select(u => u.UserId));
            Assert.Equal(new[] { "mdoe" }, repository.SearchUsers("google").PhotoTagEntities.Select(u => u.UserId));
            Assert.Equal(new[] { "jsmith", "newbie", "pending" }, repository.SearchUsers("!Admin").PhotoTagEntities.Select(u => u.UserId));
            Assert.Equal(4, repository.SearchUsers().PhotoTagEntities.Count());
        }
    }
}
