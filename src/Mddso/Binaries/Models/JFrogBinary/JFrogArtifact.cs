namespace Jalridex.Mddso.Binaries.Models.JFrogBinary;

/// <summary>
/// A file of a package version; Path is its path inside the repository.
/// </summary>
[Serializable]
public sealed record JFrogArtifact(string Repo, string Path);
