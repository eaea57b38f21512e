/*
 * Holds the payload of a delete event, with the same five snake_case fields as the cached payload.
 */
using System.Text.Json.Serialization;

namespace Jalridex.Pritenex.Binaries.Models.JFrogBinary;

public record JFrogBinaryDeleteData(
    [property: JsonPropertyName("repo_key")] string RepoKey,
    [property: JsonPropertyName("path")] string Path,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("sha256")] string Sha256,
    [property: JsonPropertyName("size")] long Size
)
{
    /// <summary>
    /// Defaults to empty strings and zero size, so no string field starts as null.
    /// </summary>
    public JFrogBinaryDeleteData() : this("", "", "", "", 0) { }
}
