// Stand-in for the host framework: its service contracts, and in-memory stores that the host fills.
namespace Mddso.Common.Data.Repositories
{
    using Mddso.Common.Data.Entities;

    public interface IWorkflowRepository
    {
        Task<Workflow?> GetById(string id, CancellationToken cancellationToken);
    }

    public sealed class InMemoryWorkflowRepository : Dictionary<string, Workflow>, IWorkflowRepository
    {
        public Task<Workflow?> GetById(string id, CancellationToken cancellationToken) => Task.FromResult(this.GetValueOrDefault(id));
    }
}

namespace Mddso.Common.Services.Classes
{
    using Mddso.Common.Data.Entities.ExtendedEntities;

    public interface IRemediationHelper<T>
    {
        Task<List<FileWithScanResult>?> FetchAllFilesWithScanResult(string scanId, CancellationToken cancellationToken);
    }

    public interface IStorageClient
    {
        /// <summary>The serialized credentials of a storage, or null when it has none.</summary>
        Task<string?> GetStorageCredentials(string storageId, CancellationToken cancellationToken);
    }

    /// <summary>The files with their scan results, by scan id.</summary>
    public sealed class InMemoryScanFiles : Dictionary<string, List<FileWithScanResult>>;

    public sealed class InMemoryRemediationHelper<T>(InMemoryScanFiles files) : IRemediationHelper<T>
    {
        public Task<List<FileWithScanResult>?> FetchAllFilesWithScanResult(string scanId, CancellationToken cancellationToken)
            => Task.FromResult(files.GetValueOrDefault(scanId));
    }

    public sealed class InMemoryStorageClient : Dictionary<string, string>, IStorageClient
    {
        public Task<string?> GetStorageCredentials(string storageId, CancellationToken cancellationToken) => Task.FromResult(this.GetValueOrDefault(storageId));
    }
}

namespace Mddso.Common.Services.Interfaces
{
    using Mddso.Common.Events.Discovery;
    using Mddso.Common.Models;

    public interface IServiceEqualityComparer
    {
        bool HasSameLocation(StorageMessage storage, IEnumerable<StorageMessage> sameVendorTypeStorages);
    }

    public interface IServiceCapabilityResolver
    {
        List<ServiceCapability> GetSupportedCapabilities();
        List<ProtocolType> GetSupportedProtocolTypes();
    }
}

namespace Mddso.Common.Services.Interfaces.ServiceSpecific
{
    using System.Text.Json.Serialization;
    using Mddso.Common.Models;

    public enum CredentialsType
    {
        BasicAuth,
        AccessToken
    }

    public abstract record CredentialsMessage(CredentialsType CredentialsType)
    {
        /// <summary>Ignored in JSON: the subtypes' discriminator has the same name.</summary>
        [JsonIgnore]
        public CredentialsType CredentialsType { get; init; } = CredentialsType;
    }

    public interface ICredentialsDeserializer
    {
        bool TryDeserializeCredentials(string serializedCredentials, ProtocolType protocolType, out CredentialsMessage? credentials);
    }
}

namespace Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies
{
    using Mddso.Common.Events.Discovery;
    using Mddso.Common.Mediator.Integrations.Discovery.EnumerateReferences;
    using Mddso.Common.RpcResponses;
    using jalridex.mdss.eventbus.common;

    public sealed class TestConnectionCommandRequest
    {
        public CredentialsMessage? Credentials { get; set; }
        public string? Service { get; set; }
    }

    public class TestConnectionCommandResponse : RpcResponse;

    public interface ITestConnectionStrategy
    {
        Task<TestConnectionCommandResponse> TestConnection(TestConnectionCommandRequest request, CancellationToken cancellationToken);
    }

    public interface IEnumerateStorageContentStrategy
    {
        Task<EnumerateStorageContentRpcResponse> EnumerateStorageContent(StorageMessage storageMessage, EnumerateStorageContentEvent enumerateStorageContentEvent, CredentialsMessage? credentialMessage = default, CancellationToken cancellationToken = default);
    }

    public interface IEnumerateWorkspaceStrategy
    {
        Task<EnumerateStorageResourcesResponse> EnumerateWorkspaces(CredentialsMessage credentialMessage);
    }

    public interface IEnumerateReferencesStrategy
    {
        Task<EnumerateRepositoryReferenceResponse> EnumerateReferences(EnumerateRepositositoryReferencesQueryRequest request, CredentialsMessage? credentials, CancellationToken cancellationToken);
    }
}

namespace Mddso.Common.RpcResponses
{
    using System.Text.Json.Nodes;
    using jalridex.mdss.eventbus.common;

    public class EnumerateStorageContentRpcResponse : RpcResponse
    {
        public JsonObject? Content { get; set; }
    }

    public class EnumerateStorageResourcesResponse : RpcResponse;

    public class EnumerateRepositoryReferenceResponse : RpcResponse;
}

namespace Mddso.Common.Mediator.Integrations.Discovery.EnumerateReferences
{
    public sealed class EnumerateRepositositoryReferencesQueryRequest;
}
