namespace Jalridex.Mddso.Binaries.Models.JFrogBinary;

/// <summary>
/// One entry of the Artifactory repository listing.
/// </summary>
[Serializable]
public sealed record JFrogArtifactoryRepositoryDto
{
    public required string Key { get; init; }
    public string? Type { get; init; }
    public string? PackageType { get; init; }
    public string? Url { get; init; }

    /// <summary>
    /// The repository id is "key@connectionName", whose native id is the key.
    /// </summary>
    public JFrogArtifactoryRepository ToJFrogRepository(string connectionName) => new()
    {
        Id = $"{Key}@{connectionName}",
        Name = Key,
        Type = Type,
        PackageType = PackageType,
        Url = Url
    };
}
