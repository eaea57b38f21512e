// Stand-in for the JFrog Artifactory and Nexus Repository Manager servers: the repositories and
// their files, held in memory.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace RepositoryServer;

public sealed record Seed(string User, string Password, string AccessToken, List<SeedRepository> Repositories)
{
    public static Seed Load(string path)
        => JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), JsonSerializerOptions.Web)
           ?? throw new InvalidDataException($"No seed in {path}");
}

/// <summary>A repository: its name, format (maven2, npm, raw...), type (hosted...) and files (path to text).</summary>
public sealed record SeedRepository(string Name, string Format, string Type, Dictionary<string, string> Files);

internal sealed class RepositoryStore(Seed seed)
{
    private sealed record Repository(string Name, string Format, string Type, SortedDictionary<string, byte[]> Files);

    private readonly Lock _lock = new();
    private readonly List<Repository> _repositories = [.. seed.Repositories.Select(repository => new Repository(
        repository.Name, repository.Format, repository.Type,
        new SortedDictionary<string, byte[]>(repository.Files.ToDictionary(file => file.Key.Trim('/'), file => Encoding.UTF8.GetBytes(file.Value)), StringComparer.Ordinal)))];

    /// <summary>Stable for a path, so that a search and a later delete agree.</summary>
    public static string AssetId(string repository, string path)
        => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes($"{repository}/{path}")))[..24];

    public IEnumerable<(string Name, string Format, string Type)> Repositories()
        => _repositories.Select(repository => (repository.Name, repository.Format, repository.Type));

    public string? Format(string repository) => Find(repository)?.Format;

    /// <summary>The folder's direct children, or null when the repository or folder is absent.</summary>
    public List<(string Name, bool Folder)>? ListFolder(string repository, string folder)
    {
        lock (_lock)
        {
            if (Find(repository) is not { } found) return null;
            var prefix = folder.Trim('/') is { Length: > 0 } trimmed ? trimmed + "/" : "";
            var children = found.Files.Keys.Where(path => path.StartsWith(prefix, StringComparison.Ordinal))
                .Select(path => path[prefix.Length..].Split('/'))
                .Select(segments => (Name: segments[0], Folder: segments.Length > 1))
                .Distinct().ToList();
            return prefix.Length > 0 && children.Count == 0 ? null : children;
        }
    }

    /// <summary>The file paths grouped into components by their folder, or null for an absent repository.</summary>
    public List<List<string>>? Components(string repository)
    {
        lock (_lock)
        {
            return Find(repository)?.Files.Keys.GroupBy(path => Path.GetDirectoryName(path) ?? "").Select(group => group.ToList()).ToList();
        }
    }

    /// <summary>The paths that are the name, or that have a folder of that name.</summary>
    public List<string> SearchAssets(string repository, string name)
    {
        lock (_lock)
        {
            return Find(repository)?.Files.Keys.Where(path => path == name.Trim('/') || path.Split('/')[..^1].Contains(name)).ToList() ?? [];
        }
    }

    public bool DeleteAsset(string id)
    {
        lock (_lock)
        {
            return _repositories.Any(repository => repository.Files.Keys
                .FirstOrDefault(path => AssetId(repository.Name, path) == id) is { } path && repository.Files.Remove(path));
        }
    }

    public byte[]? Read(string repository, string path)
    {
        lock (_lock)
        {
            return Find(repository)?.Files.GetValueOrDefault(path.Trim('/'));
        }
    }

    public bool Write(string repository, string path, byte[] content)
    {
        lock (_lock)
        {
            if (Find(repository) is not { } found) return false;
            found.Files[path.Trim('/')] = content;
            return true;
        }
    }

    private Repository? Find(string name) => _repositories.FirstOrDefault(repository => repository.Name == name);
}
