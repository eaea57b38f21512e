using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using MediatR;

namespace Jalridex.Mddso.Binaries.Models.Remediation;

/// <summary>
/// The scan to remediate; without Files, the scan's files are fetched with their scan results.
/// </summary>
public sealed class DeletePackagesPipelineCommandRequest : IRequest
{
    public required Scan Scan { get; init; }
    public List<FileWithScanResult>? Files { get; init; }
}
