using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Models;
using Microsoft.Extensions.Logging;

namespace Jalridex.Mddso.Binaries.Helpers;

/// <summary>
/// Helper class for evaluating remediation conditions.
/// </summary>
internal static class RemediationEvaluationHelper
{
    /// <summary>
    /// Determines if a remediation should be applied based on the file's scan result.
    /// </summary>
    /// <typeparam name="T">The type of remediation configuration.</typeparam>
    /// <param name="logger">Logger for debugging information.</param>
    /// <param name="file">The file with scan results.</param>
    /// <param name="remediation">The remediation configuration to evaluate.</param>
    /// <param name="remediationName">The name of the remediation type for logging.</param>
    /// <returns>True if the remediation should be applied, false otherwise.</returns>
    public static bool ShouldApplyRemediation<T>(
        ILogger logger,
        FileWithScanResult file,
        T remediation,
        string remediationName)
        where T : Remediation
    {
        // Any missing part of the scan result becomes null, and nulls are passed on to the shared
        // rule using the Strict definition.
        var blockedReason = file.CoreResult?.ProcessInfo?.BlockedReason;
        var vulnerabilityCounts = file.CoreResult?.SbomInfo?.FinalVerdict?.VulnerabilityCounts;
        var shouldApplyRemediation = RemediationExtensions.ShouldApplyRemediation(BlockedFileDefinition.Strict, blockedReason, vulnerabilityCounts, remediation);

        logger.LogDebug(
            "File {FilePath} {RemediationName} evaluation: ShouldApply={NeedsRemediation}, BlockedReason={BlockedReason}, " +
            "HasVulnerabilities={HasVulnerabilities}, HasSecrets={HasSecrets}, HasMalware={HasMalware}",
            file.Path,
            remediationName,
            shouldApplyRemediation,
            blockedReason,
            vulnerabilityCounts != null && blockedReason != null && blockedReason.Contains("Vulnerable Verdict by SBOM"),
            vulnerabilityCounts != null && blockedReason != null && blockedReason.Contains("Sensitive Data Found"),
            vulnerabilityCounts != null && blockedReason != null && blockedReason.Contains("Infected"));

        return shouldApplyRemediation;
    }
}
