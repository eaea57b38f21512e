/*
 * Lists a JFrog or Nexus server's repositories: each GetRepositories overload joins an API path
 * onto Domain, and GetList sends an authenticated GET on the one HttpClient taken at construction.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Mddso.Common;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Pritenex.Common.Extensions;
using jalridex.mdcs.common;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.Models.NexusBinary;

namespace Jalridex.Mddso.Binaries.Services;

internal sealed class RepositoryClient(IHttpClientProvider httpClientProvider) : IRepositoryClient
{
    private static readonly List<MediaTypeWithQualityHeaderValue> JsonMediaTypes = [new("application/json")];
    private readonly HttpClient _restClient = httpClientProvider.GetHttpClient();

    /// <summary>
    /// Combine trims slashes, so a Domain with or without a trailing '/' gives exactly one before
    /// the API path; a relative Domain throws UriFormatException.
    /// </summary>
    public Task<List<JFrogArtifactoryRepositoryDto>> GetRepositories(JFrogAccessTokenTypeCredentialsMessage jFrogCredentials, CancellationToken cancellationToken)
        => GetList<JFrogArtifactoryRepositoryDto>(UriUtils.Combine(new Uri(jFrogCredentials.Domain), "artifactory/api/repositories"), jFrogCredentials, cancellationToken);

    public Task<List<NexusRepositoryDto>> GetRepositories(NexusCredentialsMessage nexusCredentials, CancellationToken cancellationToken)
        => GetList<NexusRepositoryDto>(UriUtils.Combine(new Uri(nexusCredentials.Domain), "service/rest/v1/repositories"), nexusCredentials, cancellationToken);

    /// <summary>
    /// A failed status throws HttpRequestException; a JSON null body gives null.
    /// </summary>
    private async Task<List<T>> GetList<T>(string url, CredentialsMessage credentials, CancellationToken cancellationToken)
    {
        using var request = BuildHttpRequest(HttpMethod.Get, url, credentials, null, JsonMediaTypes);
        using var response = await _restClient.SendAsync(request, cancellationToken);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<List<T>>(cancellationToken))!;
    }

    /// <summary>
    /// Builds without sending; the caller owns the returned message and disposes it, as GetList
    /// does with using.
    /// </summary>
    public HttpRequestMessage BuildHttpRequest(HttpMethod method, string url, CredentialsMessage credentials, HttpContent? requestBody = null, List<MediaTypeWithQualityHeaderValue>? headers = null)
    {
        var request = new RestRequest(method, url) { Content = requestBody };
        // The runtime type of the credentials picks the scheme: a JFrog access token goes as
        // Bearer, and Nexus basic credentials go as Basic with the UTF-8 base64 of "user:password"
        // (user a, password b gives YTpi); any other type throws ArgumentException.
        request.Headers.Authorization = credentials switch
        {
            JFrogAccessTokenTypeCredentialsMessage jFrog => new AuthenticationHeaderValue("Bearer", jFrog.AccessToken),
            NexusBasicAuthCredentialsMessage nexus => new AuthenticationHeaderValue("Basic", $"{nexus.Username}:{nexus.Password}".EncodeToBase64()),
            _ => throw new ArgumentException($"Unsupported credentials type {credentials.GetType().Name}.", nameof(credentials))
        };
        // Null headers leave Accept unset; given media types are added to the Accept values rather
        // than replacing them.
        headers?.ForEach(request.Headers.Accept.Add);
        return request;
    }
}
