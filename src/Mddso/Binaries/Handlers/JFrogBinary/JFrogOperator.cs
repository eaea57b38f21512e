/*
 * Lists a JFrog repository's contents by walking its folder tree through the storage API, one
 * level per call. GetFolder builds the Artifact endpoint url, builds the request with the
 * credentials through the repository client, and maps a 404 to null. Each public listing method
 * then keeps either the folders (packages, versions) or the files (artifacts) of that level. The
 * package type is not read from the tree; it comes from the server's repository list. Every call
 * shares the one HttpClient taken at construction.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Mddso.Common;
using Mddso.Common.Helpers;
using Jalridex.Mddso.Binaries.Exceptions;
using Jalridex.Mddso.Binaries.Handlers.JFrogBinary.Interfaces;
using Jalridex.Mddso.Binaries.Helpers;
using Jalridex.Mddso.Binaries.Models;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.Services;

namespace Jalridex.Mddso.Binaries.Handlers.JFrogBinary;

/// <summary>
/// Reads repositories through the storage API: the repository's folders are its packages, a
/// package's folders its versions, and a version's files its artifacts.
/// </summary>
internal sealed class JFrogOperator(
    IHttpClientProvider httpClientProvider,
    IRepositoryClient repositoryClient,
    IJFrogRegistryApiEndpointBuilder endpointBuilder,
    ILogger<JFrogOperator> logger) : IJFrogOperator
{
    /// <summary>
    /// The client is taken once per operator instance and reused for every folder request.
    /// </summary>
    private readonly HttpClient _restClient = httpClientProvider.GetHttpClient();

    public async Task<string?> GetRepositoryPackageType(JFrogAccessTokenTypeCredentialsMessage credentials, string repositoryId, CancellationToken cancellationToken = default)
    {
        var repositoryKey = MetadataHelper.GetRepoNativeId(repositoryId);
        var repositories = await repositoryClient.GetRepositories(credentials, cancellationToken);
        // A repository key that is not in the list, or a null list, gives null rather than an
        // error.
        return repositories?.FirstOrDefault(repository => repository.Key == repositoryKey)?.PackageType;
    }

    public async Task<IEnumerable<JFrogPackage>> GetPackagesForRepository(string repositoryName, string packageType, JFrogAccessTokenTypeCredentialsMessage credentials, CancellationToken cancellationToken = default)
    {
        // An empty path lists the repository root. A 404 here becomes an exception, whereas
        // ListPackageVersions returns null for a missing folder.
        var folder = await GetFolder(repositoryName, "", credentials, cancellationToken)
                     ?? throw new JFrogOperatorException($"Repository {repositoryName} was not found.");
        // packageType is only logged; the listing is the same for every type.
        logger.LogDebug("Listing {PackageType} packages of repository {RepositoryName}", packageType, repositoryName);
        // Child uris such as "/lib-a" are stripped of '/' to give the package name "lib-a"; files
        // at the root are dropped.
        return [.. folder.Children.Where(child => child.Folder).Select(child => new JFrogPackage(child.Uri.Trim('/')))];
    }

    public async Task<List<JFrogPackageVersion>?> ListPackageVersions(string repositoryName, string packageName, JFrogAccessTokenTypeCredentialsMessage credentials, string packageType, CancellationToken cancellationToken = default)
    {
        // A package folder that the server does not hold gives null. Each version keeps the
        // package name it was asked for.
        var folder = await GetFolder(repositoryName, packageName, credentials, cancellationToken);
        return folder?.Children.Where(child => child.Folder).Select(child => new JFrogPackageVersion(packageName, child.Uri.Trim('/'))).ToList();
    }

    public async Task<List<JFrogArtifact>> GetArtifactsForPackage(string repositoryName, JFrogPackageVersion packageVersion, JFrogAccessTokenTypeCredentialsMessage credentials, PackageType packageType, CancellationToken cancellationToken = default)
    {
        // For example, package "lib-a" and version "1.0" give the path "lib-a/1.0".
        var versionPath = $"{packageVersion.PackageName}/{packageVersion.VersionName}";
        var folder = await GetFolder(repositoryName, versionPath, credentials, cancellationToken)
                     ?? throw new JFrogOperatorException($"Version folder {versionPath} was not found in repository {repositoryName}.");
        logger.LogDebug("Listing artifacts of {PackageType} package version {VersionPath}", packageType, versionPath);
        // Only files are kept, and subfolders are not descended. For example, the child
        // "/lib-a-1.0.jar" becomes path "lib-a/1.0/lib-a-1.0.jar" in repositoryName.
        return [.. folder.Children.Where(child => !child.Folder).Select(child => new JFrogArtifact(repositoryName, $"{versionPath}/{child.Uri.Trim('/')}"))];
    }

    /// <summary>
    /// The storage API's listing of a folder, or null when the server does not hold it.
    /// </summary>
    private async Task<JFrogArtifactDto?> GetFolder(string repositoryName, string path, JFrogAccessTokenTypeCredentialsMessage credentials, CancellationToken cancellationToken)
    {
        // The domain comes from the credentials, so the same repository name can point at
        // different servers.
        var url = endpointBuilder.BuildUrl(RegistryEndpointType.Artifact, repositoryName, path, credentials.Domain);
        using var request = repositoryClient.BuildHttpRequest(HttpMethod.Get, url, credentials);
        // The request and the response are both disposed when the method returns.
        using var response = await _restClient.SendAsync(request, cancellationToken);
        // Only 404 maps to null; any other non-success status throws HttpRequestException from
        // EnsureSuccessStatusCode.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        // A body that is the JSON literal null also yields null.
        return await response.Content.ReadFromJsonAsync<JFrogArtifactDto>(cancellationToken);
    }
}
