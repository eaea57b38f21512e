/*
 * Picks which of the workflow's two binary copy lanes, Allowed and Blocked, apply to one source
 * and destination repository pair, and pairs each lane with its matching service connection.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Binaries.Helpers;

/// <summary>
/// Resolves Allowed/Blocked CopyRemediation lanes for a source->destination repository pair.
/// </summary>
internal static class CopyLaneResolver
{
    /// <summary>
    /// Returns zero, one or two lanes, with Allowed before Blocked. A lane is dropped when its copy
    /// is disabled or when none of its connections matches both repository ids by exact,
    /// case-sensitive string equality. Only the first matching connection in each lane is kept.
    /// </summary>
    public static IReadOnlyList<ActivatedCopyLane> ResolveActivatedLanes(
        Workflow workflow,
        string sourceRepository,
        string destinationRepository)
    {
        ArgumentNullException.ThrowIfNull(workflow);

        var binary = workflow.FileRemediations.Binary;
        var lanes = new (string Name, CopyRemediation Copy)[]
        {
            (nameof(BinaryLanes.Allowed), binary.Allowed.Copy),
            (nameof(BinaryLanes.Blocked), binary.Blocked.Copy)
        };

        return
        [
            .. lanes
                .Where(l => l.Copy.IsEnabled)
                .Select(l => new
                {
                    l.Name,
                    Connection = l.Copy.ServiceConnections.FirstOrDefault(s =>
                        s.SourceRepositoryId == sourceRepository && s.DestinationRepositoryId == destinationRepository)
                })
                .Where(x => x.Connection is not null)
                .Select(x => new ActivatedCopyLane(x.Name, x.Connection!))
        ];
    }
}
