/*
 * Holds one Artifactory repository; ToJFrogRepository sets Id to "key@connectionName", so cutting
 * at '@' gives back Name.
 */
namespace Jalridex.Mddso.Binaries.Models.JFrogBinary;

[Serializable]
public sealed record JFrogArtifactoryRepository
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public string? Type { get; init; }
    public string? PackageType { get; init; }
    public string? Url { get; init; }
}
