/*
 * Turns an endpoint type, a repository name and an artifact path into a full registry URL under
 * the "artifactory" segment of the given domain.
 */
using jalridex.mdcs.common;

namespace Jalridex.Mddso.Binaries.Helpers;

internal sealed class JFrogRegistryApiEndpointBuilder : IJFrogRegistryApiEndpointBuilder
{
    /// <summary>
    /// domain must be an absolute URI, because the Uri constructor throws on a relative string.
    /// </summary>
    public string BuildUrl(RegistryEndpointType endpointType, string repositoryName, string artifactPath, string domain)
    {
        var path = GetPath(endpointType, repositoryName, artifactPath);
        // The combined URL is not decoded, so a "+" or an escape in the repository or path stays as it is.
        return UriUtils.Combine(new Uri(domain), "artifactory" + path);
    }

    /// <summary>
    /// Artifact, Repository, Download and Upload use the repository name, while Aql ignores both
    /// name and path. Only Download and Upload trim slashes, and they yield the same path:
    /// repository "/libs/" with path "a/b.jar/" becomes "/libs/a/b.jar". A null artifact path
    /// leaves a trailing "/".
    /// </summary>
    private static string GetPath(RegistryEndpointType endpointType, string repositoryName, string artifactPath)
    {
        return endpointType switch
        {
            RegistryEndpointType.Artifact => "/api/storage/" + repositoryName + "/" + artifactPath,
            RegistryEndpointType.Aql => "/api/search/aql",
            RegistryEndpointType.Repository => "/api/docker/" + repositoryName + "/v2/_catalog",
            RegistryEndpointType.Download => "/" + repositoryName.Trim('/') + "/" + artifactPath?.Trim('/'),
            RegistryEndpointType.Upload=> "/" + repositoryName.Trim('/') + "/" + artifactPath?.Trim('/'),
            _ => throw new ArgumentException("Invalid registry endpoint type.", nameof(endpointType)),
        };
    }
}
