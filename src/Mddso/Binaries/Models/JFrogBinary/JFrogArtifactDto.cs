/*
 * Serializable records describing a repository path listing: the repo and path, plus each child
 * entry's URI and whether that entry is a folder.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Binaries.Models.JFrogBinary;
[Serializable]
public sealed record JFrogArtifactDto
{
    public required string Repo { get; init; }
    public required string Path { get; init; }
    public required List<Child> Children { get; init; }
}

[Serializable]
public sealed record Child
{
    public required string Uri { get; init; }
    public required bool Folder { get; init; }
}
