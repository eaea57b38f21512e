using Mddso.Common.Helpers;
using Mddso.Common.Models.Pagination;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;

namespace Jalridex.Mddso.Binaries.Helpers.JFrogBinary;

internal sealed class JFrogBinaryPaginationHelper()
    : BinaryPaginationHelper<JFrogArtifactoryRepository>(repository => repository.Id, repository => repository.Name), IJFrogBinaryPaginationHelper
{
    /// <summary>
    /// Every repository of the list comes from the one connection, so the native ids alone are
    /// compared.
    /// </summary>
    public ValidationResult<JFrogArtifactoryRepository> GetValidatedScannedRepositories(List<PrioritizedRepositories> prioritizedRepositories, List<JFrogArtifactoryRepository> repositories, ushort pageSize, string connectionName)
        => GetValidatedScannedRepositories(prioritizedRepositories, repositories, pageSize);
}
