/*
 * Talks to a Nexus repository server over HTTP. GetAllAssetsForRepository walks the paged
 * components endpoint and flattens the assets of each component on each page into one list.
 * ExtractAssetIdFromSearchResponse takes the first asset id from a search response body. One
 * HttpClient is taken from the provider in the constructor and reused for every page, while each
 * request is built by the repository client from the Nexus credentials.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common;
using Mddso.Common.Models;
using Jalridex.Mddso.Binaries.Constants;
using Jalridex.Mddso.Binaries.Exceptions;
using Jalridex.Mddso.Binaries.Handlers.NexusBinary.Interfaces;
using Jalridex.Mddso.Binaries.Helpers.NexusBinary;
using Jalridex.Mddso.Binaries.Models.NexusBinary;
using Jalridex.Mddso.Binaries.Services;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Web;
using jalridex.mdcs.common;

namespace Jalridex.Mddso.Binaries.Handlers.NexusBinary
{
    internal class NexusOperator : INexusOperator
    {
        private readonly IRepositoryClient _repositoryService;
        private readonly ILogger<NexusOperator> _logger;
        /// <summary>
        /// Obtained once per operator and shared by all calls and pages; this class never disposes
        /// it.
        /// </summary>
        private readonly HttpClient restClient;

        public NexusOperator(IHttpClientProvider httpClientProvider, IRepositoryClient repositoryService, ILogger<NexusOperator> logger)
        {
            _repositoryService = repositoryService;
            _logger = logger;
            restClient = httpClientProvider.GetHttpClient();
        }

        /// <summary>
        /// Follows continuationToken pages until the server stops sending one. A failed status or a
        /// null body on any page throws BinaryServiceException, so a partial listing is never returned.
        /// </summary>
        public async Task<List<NexusAsset>> GetAllAssetsForRepository(NexusCredentialsMessage nexusCredentials, string repositoryName, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _logger.LogInformation("Starting asset discovery for Nexus repository {RepositoryName}.", repositoryName);
            var allAssets = new List<NexusAsset>();
            string? continuationToken = null;
            int pageCount = 0;

            do
            {
                // The URL is rebuilt from Domain on every page. For example, repository "my repo"
                // becomes "?repository=my%20repo", and the server's token is appended the same way
                // from the second page on.
                var queryUrl = UriUtils.Combine(new Uri(nexusCredentials.Domain), "/service/rest/v1/components");
                queryUrl += $"?repository={Uri.EscapeDataString(repositoryName)}";
                if (continuationToken != null)
                {
                    queryUrl += $"&continuationToken={Uri.EscapeDataString(continuationToken)}";
                }

                // Counted before the request is sent, so a page that then fails is still counted
                // in its error; one failed first request reports page one.
                pageCount++;
                _logger.LogDebug("Fetching components page {PageNumber} for repository {RepositoryName}.", pageCount, repositoryName);
                // Both using declarations are scoped to the loop body, so each page's request and
                // response are disposed before the next page is fetched.
                using var request = _repositoryService.BuildHttpRequest(HttpMethod.Get, queryUrl, nexusCredentials, null, null);
                using var response = await restClient.SendAsync(request, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    _logger.LogError("Failed to list components for repository {RepositoryName}. StatusCode: {StatusCode}", repositoryName, response.StatusCode);
                    throw new BinaryServiceException($"Failed to list components for repository {repositoryName}. StatusCode: {response.StatusCode}");
                }

                var componentsResponse = await response.Content.ReadFromJsonAsync<NexusComponentsResponse>(cancellationToken);
                if (componentsResponse == null)
                {
                    _logger.LogDebug("Received null components response on page {PageNumber} for repository {RepositoryName}.", pageCount, repositoryName);
                    throw new BinaryServiceException($"Received null components response on page {pageCount} for repository {repositoryName}.");
                }

                int pageAssetCount = 0;
                // Assets are counted per page for the log. For example, two components holding 3
                // and 1 assets give pageAssetCount 4 and add four entries to allAssets.
                foreach (var component in componentsResponse.Items)
                {
                    pageAssetCount += component.Assets.Count;
                    allAssets.AddRange(component.Assets);
                }

                _logger.LogDebug("Page {PageNumber} returned {ComponentCount} components with {AssetCount} assets for repository {RepositoryName}.", pageCount, componentsResponse.Items.Count, pageAssetCount, repositoryName);
                // Only a null token ends the loop; any other value, even an empty one, leads to
                // another request.
                continuationToken = componentsResponse.ContinuationToken;
            }
            while (continuationToken != null);

            _logger.LogInformation("Completed asset discovery for Nexus repository {RepositoryName}. Total pages: {PageCount}, total assets: {AssetCount}.", repositoryName, pageCount, allAssets.Count);
            return allAssets;
        }

        /// <summary>
        /// Returns only the first item's id and ignores further matches. An empty "items" array or
        /// a JSON null id throws InvalidOperationException. A missing "items" property makes
        /// GetProperty throw KeyNotFoundException, and malformed JSON makes Parse throw
        /// JsonException.
        /// </summary>
        public static string ExtractAssetIdFromSearchResponse(string responseContent)
        {
            using var document = JsonDocument.Parse(responseContent);
            var itemsArray = document.RootElement.GetProperty("items");

            if (itemsArray.GetArrayLength() == 0)
            {
                throw new InvalidOperationException("No matching asset found in Nexus repository");
            }

            var firstItem = itemsArray[0];
            return firstItem.GetProperty("id").GetString() ??
                   throw new InvalidOperationException("Asset ID is null in Nexus search response");
        }
    }
}
