/*
 * Nexus contract for searching repositories by name and choosing a page's scanned repositories.
 * Unlike the JFrog contract, it accepts a null prioritized list and takes no connection name.
 */
using Mddso.Common.Helpers;
using Mddso.Common.Models.Pagination;
using Jalridex.Mddso.Binaries.Models.NexusBinary;

namespace Jalridex.Mddso.Binaries.Helpers.NexusBinary;

internal interface INexusBinaryPaginationHelper
{
    List<NexusRepository> GetSearchRepositories(List<NexusRepository> repositories, string? search);

    ValidationResult<NexusRepository> GetValidatedScannedRepositories(List<PrioritizedRepositories>? prioritizedRepositories, List<NexusRepository> repositories, ushort pageSize);
}
