/*
 * Copies and deletes artifacts over HTTP using repository credentials. A copy downloads from the
 * source with a headers-only read, then streams the body into one multipart upload for each copy
 * lane that CopyLaneResolver activates for the source and destination pair. Cross-instance copies
 * reuse that same path, uploading with the destination credentials. Deletion first searches for
 * the asset by name to get its id, then deletes by that id. Downloads use the credentials given at
 * construction, while uploads use the credentials carried in the request.
 */
using Mddso.Common;
using Mddso.Common.Data.Entities;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using MediatR;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Binaries.Handlers.NexusBinary;
using Jalridex.Mddso.Binaries.Helpers;
using Jalridex.Mddso.Binaries.Helpers.NexusBinary;
using Jalridex.Mddso.Binaries.Mediator.CopyPackage.CopyBetweenServices;
using Jalridex.Mddso.Binaries.Mediator.CopyPackage.CopyInService;
using Jalridex.Mddso.Binaries.Models.NexusBinary;
using Jalridex.Mddso.Binaries.Models.Remediation;
using Jalridex.Mddso.Binaries.Services;
using jalridex.mdcs.common;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalridex.Mddso.Binaries.Integrations;

internal partial class NexusBinaryIntegrationClient : IBinaryIntegrationClient
{
    /// <summary>
    /// Supplies the download domain and request authentication. DeleteArtifact additionally
    /// requires these to be basic-auth credentials.
    /// </summary>
    private NexusCredentialsMessage _credentials;
    private readonly IRepositoryClient _repositoryClient;
    private readonly ILogger<NexusBinaryIntegrationClient> _logger;
    /// <summary>
    /// Taken once from the provider and used for downloads and uploads. DeleteArtifact sends
    /// through the client passed to it instead.
    /// </summary>
    private readonly HttpClient restClient;

    /// <summary>
    /// Compared against the lower-cased destination type. Raw destinations accept any source type
    /// and also need directory and filename form fields.
    /// </summary>
    private const string RawRepositoryType = "raw";
    private const string AssetSuffix = ".asset";
    /// <summary>
    /// Raw uploads name their file field with this suffix; every other type uses AssetSuffix.
    /// </summary>
    private const string Asset1Suffix = ".asset1";

    public NexusBinaryIntegrationClient(
        NexusCredentialsMessage credentials,
        IRepositoryClient repositoryClient,
        IHttpClientProvider httpClientProvider,
        ILogger<NexusBinaryIntegrationClient> logger)
    {
        _credentials = credentials;
        _repositoryClient = repositoryClient;
        _logger = logger;
        restClient = httpClientProvider.GetHttpClient();
    }

    /// <summary>
    /// Captures the segment after "/packages/"; for example, "npm/packages/lodash/-/x.tgz" yields
    /// "lodash".
    /// </summary>
    [GeneratedRegex("/packages/([^/]+)")]
    private static partial Regex NexusPackagesPathRegex();

    /// <summary>
    /// Domain is joined to the path with no separator, so it must already end in "/". Repository
    /// and name are escaped into the query.
    /// </summary>
    private static string GetSearchAssetUrl(string domain, string repositoryKey, string packageName)
    {
        const string searchAssetPath = "service/rest/v1/search/assets";
        return $"{domain}{searchAssetPath}?repository={Uri.EscapeDataString(repositoryKey)}&name={Uri.EscapeDataString(packageName)}";
    }

    /// <summary>
    /// Sends two requests with the same Basic header: a search by name in request.RepositoryKey,
    /// then a DELETE of the asset id that NexusOperator extracts from the search body. A failed
    /// search throws InvalidOperationException. The DELETE response is returned as is for the
    /// caller to inspect.
    /// </summary>
    public async Task<HttpResponseMessage> DeleteArtifact(
        DeletePackageCommandRequest request,
        HttpClient client,
        CancellationToken cancellationToken)
    {

        // Cast to NexusBasicAuthCredentialsMessage
        if (_credentials is not NexusBasicAuthCredentialsMessage nexusCredentials)
        {
            throw new InvalidOperationException(
                $"Expected credentials of type {typeof(NexusBasicAuthCredentialsMessage).FullName}");
        }

        // The Basic value is base64 of "username:password" in UTF-8, built here rather than by the
        // repository client.
        var authToken = Convert.ToBase64String(
            Encoding.UTF8.GetBytes($"{nexusCredentials.Username}:{nexusCredentials.Password}"));
        var authHeader = new AuthenticationHeaderValue("Basic", authToken);

        var searchAssetUrl = GetSearchAssetUrl(nexusCredentials.Domain, request.RepositoryKey, request.Path);
        // For a path with a "/packages/" segment, the search uses only the package name instead of
        // the full path.
        if (request.Path.Contains("/packages/"))
        {
            var packageName = NexusPackagesPathRegex().Match(request.Path).Groups[1].Value;
            searchAssetUrl = GetSearchAssetUrl(nexusCredentials.Domain, request.RepositoryKey, packageName);
        }

        var searchRequest = new RestRequest(HttpMethod.Get, searchAssetUrl);
        searchRequest.Headers.Authorization = authHeader;
        using var searchResponse = await client.SendAsync(searchRequest, cancellationToken);

        if (!searchResponse.IsSuccessStatusCode)
        {
            throw new InvalidOperationException("Failed to search for asset in Nexus repository");
        }

        var content = await searchResponse.Content.ReadAsStringAsync(cancellationToken);
        var assetId = NexusOperator.ExtractAssetIdFromSearchResponse(content);

        // As in GetSearchAssetUrl, the domain must already end in "/".
        var url = $"{nexusCredentials.Domain}service/rest/v1/assets/{assetId}";
        var deleteRequest = new RestRequest(HttpMethod.Delete, url);
        deleteRequest.Headers.Authorization = authHeader;

        return await client.SendAsync(deleteRequest, cancellationToken);
    }

    /// <summary>
    /// The download is read with headers only, so the body is streamed straight into the upload and
    /// buffered only when more than one lane uploads it. Any failure is logged with the paths and then rethrown.
    /// </summary>
    public async Task CopyArtifact(CopyFileInServiceCommandRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using var response = await DownloadArtifact(request.SourceRepository, request.Path, cancellationToken: cancellationToken);

            // A non-success download throws before any upload is tried, and the catch below logs
            // it.
            response.EnsureSuccessStatusCode();

            // The stream belongs to the response, so both stay open until the upload finishes.
            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
            await UploadArtifact(request.SourceRepository, request.DestinationRepository, request.Credentials, request.Path, request.Workflow, stream, cancellationToken);
            _logger.LogInformation("Successfully copied file: {Path} from Repository {SourceRepository} to {DestinationRepository}",
                request.Path, request.SourceRepository, request.DestinationRepository);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to copy file: {Path} from Repository {SourceRepository} to {DestinationRepository}",
                request.Path, request.SourceRepository, request.DestinationRepository);
            throw;
        }
    }

    /// <summary>
    /// Reuses CopyArtifact: the download uses this client's own credentials and domain, and the
    /// upload uses the destination credentials. The source repository type becomes RepositoryType
    /// on the inner request.
    /// </summary>
    public async Task CopyCrossInstanceArtifact(CopyFileBetweenServicesCommandRequest request, CancellationToken cancellationToken = default)
    {
        var downloadUploadRequest = new CopyFileInServiceCommandRequest
        {
            SourceRepository = request.SourceRepository,
            DestinationRepository = request.DestinationRepository,
            Path = request.Path,
            Workflow = request.Workflow,
            Credentials = request.DestinationCredentials,
            RepositoryType = request.SourceRepositoryType,
            ProtocolType = request.ProtocolType
        };
        await CopyArtifact(downloadUploadRequest, cancellationToken);
    }

    /// <summary>
    /// Returns as soon as headers arrive, without checking the status. The caller owns the response
    /// and must dispose it, and reading the body streams it from the server.
    /// </summary>
    public async Task<HttpResponseMessage> DownloadArtifact(string sourceRepository, string repositoryPath, string? sourceRepositoryType = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _logger.LogDebug("Downloading artifact from Nexus: {Repository}/{Path}",
            sourceRepository, repositoryPath);

        var downloadUrl = NexusBinaryUrlBuilder.GetAssetDownloadUrl(_credentials.Domain, sourceRepository, repositoryPath);

        using var downloadRequest = _repositoryClient.BuildHttpRequest(HttpMethod.Get, downloadUrl, _credentials);
        return await restClient.SendAsync(downloadRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
    }

    private async Task UploadArtifact(string sourceRepository, string destinationRepository,
        global::Mddso.Common.Services.Interfaces.ServiceSpecific.CredentialsMessage destinationCredentials,
        string path, Workflow workflow,
        Stream packageStream, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _logger.LogDebug("Uploading artifact to Nexus: {Repository}/{Path}", destinationRepository, path);
        // The credential type is checked before lane resolution, so wrong credentials fail before
        // the workflow is consulted.
        if (destinationCredentials is not NexusCredentialsMessage nexusDestinationCredentials)
        {
            throw new InvalidOperationException($"Expected credentials of type {typeof(NexusCredentialsMessage).FullName}");
        }
        var lanes = CopyLaneResolver.ResolveActivatedLanes(workflow, sourceRepository, destinationRepository);
        // With no matching enabled Allowed or Blocked connection the copy throws, so nothing is
        // uploaded.
        if (lanes.Count == 0)
        {
            throw new InvalidOperationException($"No enabled copy remediation matches source '{sourceRepository}' to destination '{destinationRepository}' in workflow.");
        }

        // One stream can be uploaded only once, so with more than one lane it is read into memory
        // first and each lane uploads its own copy from the start.
        byte[]? content = null;
        if (lanes.Count > 1)
        {
            using var buffer = new MemoryStream();
            await packageStream.CopyToAsync(buffer, cancellationToken);
            content = buffer.ToArray();
        }
        // Lanes upload one after another, Allowed before Blocked. A failure in the first lane
        // throws and skips the second.
        foreach (var lane in lanes)
        {
            await UploadForLane(lane.Name, lane.Connection, path, content is null ? packageStream : new MemoryStream(content), nexusDestinationCredentials, destinationRepository, cancellationToken);
        }
    }

    private async Task UploadForLane(
        string laneName,
        ServiceConnection connection,
        string path,
        Stream artifactStream,
        NexusCredentialsMessage nexusDestinationCredentials,
        string destinationRepository,
        CancellationToken cancellationToken)
    {
        // Types are compared lower-cased. For example, source "Maven2" to destination "maven2"
        // passes, to "raw" passes, and to "npm" throws.
        var sourcePackageType = connection.SourceRepositoryPackageType.ToLowerInvariant();
        var destinationPackageType = connection.DestinationRepositoryPackageType.ToLowerInvariant();
        if (
            sourcePackageType != destinationPackageType &&
            !destinationPackageType.Equals(RawRepositoryType, StringComparison.InvariantCulture)
        )
        {
            throw new System.Exception("Source packages can be copied into raw destination repos or the same type with source");
        }
        // The form field is named after the destination type, for example "maven2.asset", or
        // "raw.asset1" for raw destinations.
        var assetKeySuffix = destinationPackageType == RawRepositoryType
            ? destinationPackageType + Asset1Suffix
            : destinationPackageType + AssetSuffix;
        var fileStreamContent = new StreamContent(artifactStream);
        var multipartContent = new MultipartFormDataContent
        {
            { fileStreamContent, assetKeySuffix, Path.GetFileName(path) }
        };

        if (destinationPackageType.Equals(RawRepositoryType, StringComparison.OrdinalIgnoreCase))
        {
            // Splits the path into directory and file name, for example "libs/x/app.bin" into
            // "libs/x" and "app.bin". Backslashes become forward slashes, and a path with no
            // directory gives an empty directory.
            var directory = Path.GetDirectoryName(path)?.Replace("\\", "/") ?? "";
            var filename = Path.GetFileName(path);

            multipartContent.Add(new StringContent(directory), "raw.directory");
            multipartContent.Add(new StringContent(filename), "raw.asset1.filename");
        }

        // The upload goes to the domain in the destination credentials, not the domain this client
        // was built with.
        var assetUploadUrl = NexusBinaryUrlBuilder.GetAssetUploadUrl(nexusDestinationCredentials.Domain,
            destinationRepository);
        using var uploadRequest = _repositoryClient.BuildHttpRequest(HttpMethod.Post, assetUploadUrl, nexusDestinationCredentials, multipartContent);

        _logger.LogDebug("Uploading artifact to Nexus for {Lane} lane: {Repository}/{Path}", laneName, destinationRepository, path);
        using var response = await restClient.SendAsync(uploadRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

        // The error body is read only when it is JSON; otherwise a placeholder naming the content
        // type is logged. Either way HttpRequestException is thrown with the lane and status code.
        if (!response.IsSuccessStatusCode)
        {
            var contentType = response.Content.Headers.ContentType?.MediaType;
            var errorContent = contentType == "application/json"
                ? await response.Content.ReadAsStringAsync(cancellationToken)
                : $"<non-JSON response, content-type: {contentType ?? "unknown"}>";
            _logger.LogError("Failed to upload artifact to Nexus for {Lane} lane. StatusCode: {StatusCode}, Response: {Response}",
                laneName, response.StatusCode, errorContent);
            throw new HttpRequestException($"Failed to upload artifact to Nexus for {laneName} lane. StatusCode: {response.StatusCode}");
        }
    }
}
