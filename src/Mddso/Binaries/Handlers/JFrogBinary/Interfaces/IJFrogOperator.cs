using Jalridex.Mddso.Binaries.Models;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;

namespace Jalridex.Mddso.Binaries.Handlers.JFrogBinary.Interfaces;

/// <summary>
/// Reads a JFrog repository's package type, packages, versions and artifacts.
/// </summary>
public interface IJFrogOperator
{
    /// <summary>The package type of the listed repository, or null when the server does not list it.</summary>
    Task<string?> GetRepositoryPackageType(JFrogAccessTokenTypeCredentialsMessage credentials, string repositoryId, CancellationToken cancellationToken = default);

    Task<IEnumerable<JFrogPackage>> GetPackagesForRepository(string repositoryName, string packageType, JFrogAccessTokenTypeCredentialsMessage credentials, CancellationToken cancellationToken = default);

    /// <summary>The versions of the package, or null when the server does not hold the package.</summary>
    Task<List<JFrogPackageVersion>?> ListPackageVersions(string repositoryName, string packageName, JFrogAccessTokenTypeCredentialsMessage credentials, string packageType, CancellationToken cancellationToken = default);

    Task<List<JFrogArtifact>> GetArtifactsForPackage(string repositoryName, JFrogPackageVersion packageVersion, JFrogAccessTokenTypeCredentialsMessage credentials, PackageType packageType, CancellationToken cancellationToken = default);
}
