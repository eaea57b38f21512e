/*
 * Contract for turning one JFrog package version's artifacts into discovery-finished events for a
 * scan. It returns synchronously and is shaped by the credentials and the package type.
 */
using Mddso.Common.Events;
using Jalridex.Mddso.Binaries.Models;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;

namespace Jalridex.Mddso.Binaries.Helpers.JFrogBinary;

public interface IJFrogDiscoveryHelper
{
    IEnumerable<ObjectDiscoveryFinishedEvent> ContentsRegularDiscovery(string packageName, List<JFrogArtifact> artifacts, string scanId,
        JFrogAccessTokenTypeCredentialsMessage credentials, PackageType packageType, string versionName, CancellationToken cancellationToken = default);
}
