// Stand-in for the host framework: shared models and the remediation rules.
namespace Mddso.Common.Models
{
    /// <summary>The storage protocols of the host; this module supports JFrog and Nexus.</summary>
    public enum ProtocolType
    {
        JFrog,
        Nexus,
        S3,
        AzureBlob
    }

    public enum ServiceCapability
    {
        DownloadFiles,
        UploadFiles
    }

    public enum BlockedFileDefinition
    {
        Strict
    }

    public class Remediation
    {
        public bool IsEnabled { get; set; }
    }

    public static class RemediationExtensions
    {
        /// <summary>Under the Strict definition every file that has a blocked reason is blocked.</summary>
        public static bool ShouldBlock(BlockedFileDefinition definition, string? blockedReason,
            Dictionary<string, int>? vulnerabilityCounts)
            => definition == BlockedFileDefinition.Strict && !string.IsNullOrEmpty(blockedReason);

        public static bool ShouldApplyRemediation(BlockedFileDefinition definition, string? blockedReason,
            Dictionary<string, int>? vulnerabilityCounts, Remediation remediation)
            => remediation.IsEnabled && ShouldBlock(definition, blockedReason, vulnerabilityCounts);
    }

    public sealed class ServiceConnection
    {
        public string SourceServiceId { get; set; } = "";
        public string SourceRepositoryId { get; set; } = "";
        public string SourceRepositoryPackageType { get; set; } = "";
        public string DestinationServiceId { get; set; } = "";
        public string DestinationRepositoryId { get; set; } = "";
        public string DestinationRepositoryPackageType { get; set; } = "";
    }

    public sealed class AccountDto;

    public sealed class GenericStorage
    {
        public string Name { get; set; } = "";
        public ProtocolType ProtocolType { get; set; }
        /// <summary>The serialized credentials of the storage.</summary>
        public string Credentials { get; set; } = "";
    }
}

namespace Mddso.Common.Data.Entities
{
    using Mddso.Common.Data.Projections;
    using Mddso.Common.Models;

    public sealed class Workflow
    {
        public string Id { get; set; } = "";
        public FileRemediations FileRemediations { get; set; } = new();
    }

    public sealed class FileRemediations
    {
        public BinaryLanes Binary { get; set; } = new();
    }

    public sealed class BinaryLanes
    {
        public BinaryLane Allowed { get; set; } = new();
        public BinaryLane Blocked { get; set; } = new();
    }

    public sealed class BinaryLane
    {
        public CopyRemediation Copy { get; set; } = new();
        public PackageDeleteRemediation PackageDelete { get; set; } = new();
    }

    public sealed class CopyRemediation : Remediation
    {
        public List<ServiceConnection> ServiceConnections { get; set; } = [];
    }

    public sealed class PackageDeleteRemediation : Remediation
    {
        public bool HardDeleteRemediation { get; set; }
    }

    public sealed class Scan
    {
        public string Id { get; set; } = "";
        public string WorkflowId { get; set; } = "";
        public string StorageId { get; set; } = "";
        public AdditionalProperties? ScanExtProps { get; set; }
    }
}

namespace Mddso.Common.Data.Entities.ExtendedEntities
{
    public sealed class FileWithScanResult
    {
        public string Path { get; set; } = "";
        public CoreResult? CoreResult { get; set; }
    }

    public sealed class CoreResult
    {
        public ProcessInfo? ProcessInfo { get; set; }
        public SbomInfo? SbomInfo { get; set; }
    }

    public sealed class ProcessInfo
    {
        public string? BlockedReason { get; set; }
    }

    public sealed class SbomInfo
    {
        public FinalVerdict? FinalVerdict { get; set; }
    }

    public sealed class FinalVerdict
    {
        public Dictionary<string, int>? VulnerabilityCounts { get; set; }
    }
}

namespace Mddso.Common.Data.Projections
{
    public sealed class AdditionalProperties
    {
        public string? ProtocolType { get; set; }
        public string? RepositoryName { get; set; }
        public string? RepositoryType { get; set; }
        public string? WorkflowId { get; set; }
    }
}
