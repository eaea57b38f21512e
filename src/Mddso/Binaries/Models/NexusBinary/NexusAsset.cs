/*
 * Asset of a Nexus component, held in NexusComponent.Assets; only Id and Path are required.
 */
namespace Jalridex.Mddso.Binaries.Models.NexusBinary;

[Serializable]
public sealed record NexusAsset
{
    public required string Id { get; init; }
    public required string Path { get; init; }
    public string? DownloadUrl { get; init; }
    public string? Repository { get; init; }
}
