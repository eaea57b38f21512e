using Mddso.Common.Events;
using Jalridex.Mddso.Binaries.Models;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;

namespace Jalridex.Mddso.Binaries.Helpers.JFrogBinary;

/// <summary>
/// Turns a package version's artifacts into discovered objects: one per artifact for File
/// packages, one for the version folder for Folder packages.
/// </summary>
internal sealed class JFrogDiscoveryHelper(IJFrogRegistryApiEndpointBuilder endpointBuilder) : IJFrogDiscoveryHelper
{
    public IEnumerable<ObjectDiscoveryFinishedEvent> ContentsRegularDiscovery(string packageName, List<JFrogArtifact> artifacts, string scanId,
        JFrogAccessTokenTypeCredentialsMessage credentials, PackageType packageType, string versionName, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A version folder with no artifacts gives nothing, since its repository is known only
        // from them.
        var objects = packageType == PackageType.Folder
            ? artifacts.Take(1).Select(artifact => artifact with { Path = $"{packageName}/{versionName}" })
            : artifacts;

        return [.. objects.Select(artifact => new ObjectDiscoveryFinishedEvent
        {
            ScanId = scanId,
            Path = artifact.Path,
            DownloadUrl = endpointBuilder.BuildUrl(RegistryEndpointType.Download, artifact.Repo, artifact.Path, credentials.Domain),
            StorageMetadata = new JFrogSdkObjectStorageMetadata { Path = artifact.Path }
        })];
    }
}
