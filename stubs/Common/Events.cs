// Stand-in for the host framework: discovery and enumeration messages, and pagination models.
namespace Mddso.Common.Events
{
    using Mddso.Common.Models;
    using Mddso.Common.Services.Interfaces.ServiceSpecific;

    public abstract class DiscoveryStorageMessage
    {
        public string Name { get; set; } = "";
        public StorageTypeMessage StorageType { get; set; } = new();
    }

    public sealed class DiscoveryStorageMessage<T> : DiscoveryStorageMessage where T : CredentialsMessage
    {
        public required T Credentials { get; set; }
    }

    public sealed class StorageTypeMessage
    {
        public ProtocolType ProtocolType { get; set; }
    }

    /// <summary>One object found by a discovery.</summary>
    public sealed class ObjectDiscoveryFinishedEvent
    {
        public required string ScanId { get; set; }
        public required string Path { get; set; }
        public required string DownloadUrl { get; set; }
        public object? StorageMetadata { get; set; }
    }
}

namespace Mddso.Common.Events.Discovery
{
    using Mddso.Common.Events;
    using Mddso.Common.Models.Pagination;

    public class StorageMessage
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }

    public sealed class EnumerateStorageContentEvent
    {
        public string? Search { get; set; }
        public Pagination? Pagination { get; set; }
        public List<PrioritizedRepositories>? PrioritizedRepositories { get; set; }
    }

    public sealed class ScanMessage
    {
        public string Id { get; set; } = "";
    }

    public sealed class DiscoveryData
    {
        public ScanMessage ScanMessage { get; set; } = new();
        public required DiscoveryStorageMessage StorageMessage { get; set; }
        public required object StorageSpecificDiscoveryData { get; set; }
    }

    public enum DiscoveryRequestFinishedState
    {
        Success,
        NotFound
    }

    public sealed class DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState discoveryRequestFinishedState)
    {
        public DiscoveryRequestFinishedState DiscoveryRequestFinishedState { get; } = discoveryRequestFinishedState;
        public List<ObjectDiscoveryFinishedEvent> DiscoveredObjects { get; set; } = [];
    }
}

namespace Mddso.Common.Models.Pagination
{
    public sealed record Pagination
    {
        public ushort? PageSize { get; init; }
        public string? Cursor { get; init; }
        public bool IsLastPage { get; init; }
        /// <summary>Hash of the prioritized repositories that the next page starts from.</summary>
        public string? PriorityHash { get; init; }
    }

    public sealed class PaginationProps
    {
        public ushort NumberOfRequestedItems { get; set; }
        public List<PrioritizedRepositories>? PrioritizedRepositories { get; set; }
        public Pagination? Pagination { get; set; }
        public string? Cursor { get; set; }
    }

    /// <summary>One scanned repository, and whether a page has carried it yet.</summary>
    public sealed record PrioritizedRepositories(string RepositoryId, bool IsCarried = false);
}
