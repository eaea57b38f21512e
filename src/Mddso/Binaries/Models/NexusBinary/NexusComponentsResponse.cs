namespace Jalridex.Mddso.Binaries.Models.NexusBinary;

/// <summary>
/// One page of a component listing; a null ContinuationToken marks the last page.
/// </summary>
[Serializable]
public sealed record NexusComponentsResponse
{
    public List<NexusComponent> Items { get; init; } = [];
    public string? ContinuationToken { get; init; }
}

[Serializable]
public sealed record NexusComponent
{
    public List<NexusAsset> Assets { get; init; } = [];
}
