/*
 * JFrog contract for searching repositories by name and picking the scanned repositories for a
 * page. Unlike the Nexus contract, its pick also takes a connection name, and the prioritized list
 * is not nullable.
 */
using Mddso.Common.Helpers;
using Mddso.Common.Models.Pagination;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;

namespace Jalridex.Mddso.Binaries.Helpers.JFrogBinary;

internal interface IJFrogBinaryPaginationHelper
{
    List<JFrogArtifactoryRepository> GetSearchRepositories(List<JFrogArtifactoryRepository> repositories, string? search);

    ValidationResult<JFrogArtifactoryRepository> GetValidatedScannedRepositories(List<PrioritizedRepositories> prioritizedRepositories, List<JFrogArtifactoryRepository> repositories, ushort pageSize, string connectionName);
}
