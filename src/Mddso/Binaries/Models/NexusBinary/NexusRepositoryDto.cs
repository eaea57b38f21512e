using jalridex.mdcs.common;

namespace Jalridex.Mddso.Binaries.Models.NexusBinary;

/// <summary>
/// One entry of the Nexus repository listing.
/// </summary>
[Serializable]
public sealed record NexusRepositoryDto
{
    public required string Name { get; init; }
    public string? Format { get; init; }
    public string? Type { get; init; }
    public string? Url { get; init; }

    /// <summary>
    /// The repository id is "name@connectionName"; the url is built on the base url that the
    /// credentials reach.
    /// </summary>
    public NexusRepository ToNexusRepository(string? connectionName, string baseUrl) => new()
    {
        Id = $"{Name}@{connectionName}",
        Name = Name,
        Format = Format,
        Type = Type,
        Url = UriUtils.Combine(new Uri(baseUrl), "repository/" + Name)
    };
}
