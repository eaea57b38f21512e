/*
 * Holds the payload of a copy event: the same repo key, path, name and size as the other payloads,
 * plus source and target repository paths, each read from its own snake_case key.
 */
using System.Text.Json.Serialization;

namespace Jalridex.Pritenex.Binaries.Models.JFrogBinary;

public record JFrogBinaryCopyData(
    [property: JsonPropertyName("repo_key")] string RepoKey,
    [property: JsonPropertyName("path")] string Path,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("size")] long Size,
    [property: JsonPropertyName("source_repo_path")] string SourceRepoPath,
    [property: JsonPropertyName("target_repo_path")] string TargetRepoPath
)
{
    /// <summary>
    /// Defaults to empty strings and zero size.
    /// </summary>
    public JFrogBinaryCopyData() : this("", "", "", 0, "", "") { }
}
