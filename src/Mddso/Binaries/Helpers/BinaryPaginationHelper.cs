using Mddso.Common.Helpers;
using Mddso.Common.Models.Pagination;

namespace Jalridex.Mddso.Binaries.Helpers;

/// <summary>
/// The search and scanned-repository rules that JFrog and Nexus paging share.
/// </summary>
internal abstract class BinaryPaginationHelper<T>(Func<T, string> getId, Func<T, string> getName)
{
    /// <summary>
    /// Every repository whose name contains the search, ignoring case; all of them when the search
    /// is null.
    /// </summary>
    public List<T> GetSearchRepositories(List<T> repositories, string? search)
        => search == null
            ? repositories
            : [.. repositories.Where(repository => getName(repository).Contains(search, StringComparison.OrdinalIgnoreCase))];

    /// <summary>
    /// Takes, in priority order and up to the page size, the prioritized repositories that no page
    /// has carried yet and that are in the given list, and marks them as carried.
    /// </summary>
    public ValidationResult<T> GetValidatedScannedRepositories(List<PrioritizedRepositories>? prioritizedRepositories, List<T> repositories, ushort pageSize)
    {
        var carried = new List<T>();
        var nextPrioritizedRepositories = (prioritizedRepositories ?? []).Select(prioritized =>
        {
            var repository = repositories.FirstOrDefault(r => MetadataHelper.GetRepoNativeId(getId(r)) == prioritized.RepositoryId);
            if (prioritized.IsCarried || carried.Count >= pageSize || repository is null)
            {
                return prioritized;
            }
            carried.Add(repository);
            return prioritized with { IsCarried = true };
        }).ToList();

        return new ValidationResult<T> { Repositories = carried, PrioritizedRepositories = nextPrioritizedRepositories };
    }
}
