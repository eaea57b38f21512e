// Stand-in for the host framework: its helpers for discovery, JSON, hashing and repository paging.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mddso.Common.Events;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Microsoft.Extensions.Logging;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Helpers;

public abstract class DiscoveryHelperBase(
    IReadCachedProvider<AccountDto> accountCachedProvider,
    ICredentialsDeserializer credentialsDeserializer,
    ILogger logger)
{
    /// <summary>Deserializes the storage's credentials, then builds its discovery storage message.</summary>
    public DiscoveryStorageMessage GetDiscoveryStorageMessage(GenericStorage storage)
    {
        if (!credentialsDeserializer.TryDeserializeCredentials(storage.Credentials, storage.ProtocolType, out var credentials) || credentials is null)
        {
            logger.LogError("Unable to deserialize the credentials of storage {StorageName}", storage.Name);
            throw new InvalidOperationException($"Unable to deserialize the credentials of storage {storage.Name}.");
        }

        return CreateDiscoveryStorageMessage(storage, storage.ProtocolType, credentials);
    }

    protected abstract DiscoveryStorageMessage CreateDiscoveryStorageMessage(GenericStorage storage,
        ProtocolType protocolType, CredentialsMessage credentials);
}

/// <summary>Reads and writes a value as a JSON string that holds the value's own JSON.</summary>
public sealed class JsonStringConverter<T> : JsonConverter<T>
{
    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => reader.GetString() is { } json ? JsonSerializer.Deserialize<T>(json, options) : default;

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        => writer.WriteStringValue(JsonSerializer.Serialize(value, options));
}

public static class MetadataHelper
{
    /// <summary>"name@domain" gives "name"; an id without '@' is returned as it is.</summary>
    public static string GetRepoNativeId(string repositoryId)
    {
        var at = repositoryId.IndexOf('@');
        return at >= 0 ? repositoryId[..at] : repositoryId;
    }
}

public static class ObjectHashHelper
{
    public static string ComputeObjectHash(object? value)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(value))));
}

public static class PaginationHelper
{
    public static Pagination CreateNextPagination(Pagination? current, string priorityHash, string? cursor, bool isLastPage)
        => new()
        {
            PageSize = current?.PageSize,
            Cursor = cursor,
            IsLastPage = isLastPage,
            PriorityHash = priorityHash
        };
}

public sealed class RepositoriesToValidate<T>
{
    public required T Repository { get; init; }
    public required string Id { get; init; }
}

public sealed class ValidationResult<T>
{
    public List<T> Repositories { get; init; } = [];
    public List<PrioritizedRepositories> PrioritizedRepositories { get; init; } = [];
}

public class RepositoryHelper
{
    /// <summary>The scanned repositories' native ids, by service id; the host fills it.</summary>
    public Dictionary<string, List<string>> ScannedRepositories { get; } = [];

    public Task<List<PrioritizedRepositories>> GetScannedRepositories(string serviceId, CancellationToken cancellationToken, bool useCache = true)
        => Task.FromResult(ScannedRepositories.GetValueOrDefault(serviceId, []).Select(id => new PrioritizedRepositories(id)).ToList());

    /// <summary>Keeps the batch items whose id is not in the prioritized list, and hands the list on.</summary>
    public static ValidationResult<T> GetValidatedRepositories<T>(List<PrioritizedRepositories>? prioritizedRepositories, List<RepositoriesToValidate<T>> repositoriesToValidate)
        => new()
        {
            Repositories = [.. repositoriesToValidate
                .Where(candidate => prioritizedRepositories?.Any(prioritized => prioritized.RepositoryId == candidate.Id) != true)
                .Select(candidate => candidate.Repository)],
            PrioritizedRepositories = prioritizedRepositories ?? []
        };
}
