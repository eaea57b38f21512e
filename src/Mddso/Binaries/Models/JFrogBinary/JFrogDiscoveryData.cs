namespace Jalridex.Mddso.Binaries.Models.JFrogBinary;

/// <summary>
/// The JFrog part of a discovery request. Without a PackagePath every package of the repository
/// is discovered; without a PackageType it is read from the repository list by RepositoryId.
/// </summary>
[Serializable]
public sealed record JFrogDiscoveryData
{
    public required string RepositoryId { get; init; }
    public required string RepositoryName { get; init; }
    public string? PackageType { get; init; }
    public string? PackagePath { get; init; }
}
