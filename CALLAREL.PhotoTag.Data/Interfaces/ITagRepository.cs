/*
 * Disposable Tag repository for tag statistics, for reading and editing the tags of groups of
 * photos, and for merging and copying tags, with results wrapped in repository result types.
 */
using System;
using System.Collections.Generic;
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Data.Interfaces
{
  public interface ITagRepository : IRepository<Tag>, IDisposable
  {
    RepositoryResultList<TagStat> GetTagStats(string keyword = null);
    RepositoryResultList<Tag> GetPhotoTags(List<int> photoIds);
    /// <summary>
    /// Tags to add and tags to remove are passed as separate id lists.
    /// </summary>
    RepositoryResult UpdatePhotoTags(List<int> photoIds, List<int> addTagIds, List<int> removeTagIds);
    RepositoryResultSingle<MergeResult> MergeTags(Tag targetTag, List<int> sourceTagIds);
    RepositoryResultSingle<Tag> CopyTag(Tag sourceTag, Tag targetTag);
  }
}
