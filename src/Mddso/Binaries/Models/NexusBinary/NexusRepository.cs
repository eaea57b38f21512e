/*
 * Nexus repository as NexusRepositoryDto builds it: Id is "name@connection", and Url is the base
 * URL plus "repository/name".
 */
namespace Jalridex.Mddso.Binaries.Models.NexusBinary;

[Serializable]
public sealed record NexusRepository
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public string? Format { get; init; }
    public string? Type { get; init; }
    public string? Url { get; init; }
}
