using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Jalridex.Mddso.Binaries.Models;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.Models.NexusBinary;
using Jalridex.Mddso.Binaries.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Jalridex.Mddso.Binaries.Services
{
    /// <summary>
    /// Represents a service client interface for interacting with repository management systems.
    /// This interface defines methods for retrieving repository information from JFrog Artifactory
    /// and Nexus Repository Manager instances.
    /// Implementations of this interface provide HTTP-based communication with repository APIs,
    /// handling authentication via access tokens or Basic Auth credentials, and returning
    /// structured repository metadata DTOs for downstream processing and management operations.
    /// </summary>
    public interface IRepositoryClient
    {
        /// <summary>
        /// Retrieves a list of repositories from an Artifactory instance.
        /// Authenticates using an access token in the Authorization header (Bearer token).
        /// </summary>
        /// <param name="jFrogCredentials">Message containing the url and token to authenticate with.</param>
        /// <param name="cancellationToken">Cancellation token for aborting the operation.</param>
        /// <returns>List of <see cref="JFrogArtifactoryRepositoryDto"/> representing repositories.</returns>
        /// <exception cref="ArgumentException">Thrown if required input parameters are missing.</exception>
        /// <exception cref="HttpRequestException">Thrown if the API request fails.</exception>
        Task<List<JFrogArtifactoryRepositoryDto>> GetRepositories(JFrogAccessTokenTypeCredentialsMessage jFrogCredentials, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieves a list of repositories from a Nexus instance.
        /// Authenticates using Basic Auth (username:password).
        /// </summary>
        /// <param name="nexusCredentials">Message containing the url, username and password to authenticate with.</param>
        /// <param name="cancellationToken">Cancellation token for aborting the operation.</param>
        /// <returns>List of <see cref="NexusRepositoryDto"/> representing repositories.</returns>
        /// <exception cref="ArgumentException">Thrown if required input parameters are missing.</exception>
        /// <exception cref="HttpRequestException">Thrown if the API request fails.</exception>
        Task<List<NexusRepositoryDto>> GetRepositories(NexusCredentialsMessage nexusCredentials, CancellationToken cancellationToken);

        /// <summary>
        /// Builds an HTTP request for the given method and url, authenticated with the given credentials.
        /// </summary>
        /// <param name="method">The HTTP method of the request.</param>
        /// <param name="url">The target url.</param>
        /// <param name="credentials">The credentials used to authenticate the request.</param>
        /// <param name="requestBody">Optional request body.</param>
        /// <param name="headers">Optional accepted media types.</param>
        /// <returns>The prepared <see cref="HttpRequestMessage"/>.</returns>
        HttpRequestMessage BuildHttpRequest(HttpMethod method, string url, CredentialsMessage credentials, HttpContent requestBody = null, List<MediaTypeWithQualityHeaderValue> headers = null);
    }
}
