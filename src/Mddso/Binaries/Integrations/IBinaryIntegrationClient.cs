using System.Threading.Tasks;
using Jalridex.Mddso.Binaries.Models;
using System.Net.Http;
using Jalridex.Mddso.Binaries.Mediator.CopyPackage.CopyInService;
using Jalridex.Mddso.Binaries.Mediator.CopyPackage.CopyBetweenServices;
using Jalridex.Mddso.Binaries.Exceptions;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Binaries.Models.Remediation;
using System.Threading;
using Jalridex.Mddso.Binaries.Constants;
using Jalridex.Mddso.Binaries.Services.Interfaces;

namespace Jalridex.Mddso.Binaries.Integrations
{
    /// <summary>
    /// Represents a client interface for interacting with binary repositories.
    /// This interface defines methods for managing binary artifacts, including file operations such as copying,
    /// downloading, and deleting artifacts from various repository systems.
    /// </summary>
    interface IBinaryIntegrationClient
    {
        /// <summary>
        /// Sends a DELETE request to remove an artifact (package or version) from a repository.
        /// </summary>
        /// <param name="request">
        /// The delete command containing identifiers for the service instance, credentials, and target artifact location.
        /// </param>
        /// <param name="client">
        /// The configured <see cref="HttpClient"/> used to perform the DELETE operation.
        /// </param>
        /// <param name="cancellationToken">
        /// A token to observe while waiting for the asynchronous operation to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task{HttpResponseMessage}"/> representing the HTTP response returned after deletion completes.
        /// </returns>
        Task<HttpResponseMessage> DeleteArtifact(DeletePackageCommandRequest request, HttpClient client, CancellationToken cancellationToken);
        
        /// <summary>
        /// Copies or moves an artifact (file or folder) within the same repository or between repositories within the same instance.
        /// 
        /// Supported scenarios:
        /// <list type="bullet">
        /// <item><description><strong>File/package copy</strong> - Copies a file from a disabled repository into the first canary repository within the same instance.</description></item>
        /// <item><description><strong>Folder/version copy</strong> - Copies a folder from a disabled repository into its corresponding canary repository within the same instance.</description></item>
        /// <item><description><strong>Folder/version move</strong> - Moves a folder from an infected repository into its corresponding quarantine repository within the same instance.</description></item>
        /// </list>
        /// </summary>
        /// <param name="request">
        /// The copy package request containing source/target repositories, file/version keys, service configuration, and operation metadata.
        /// </param>
        /// <param name="cancellationToken">
        /// A token to observe while waiting for the asynchronous operation to complete.
        /// </param>
        /// <returns>A <see cref="Task"/> representing the asynchronous copy or move operation.</returns>
        Task CopyArtifact(CopyFileInServiceCommandRequest request, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Copies or moves an artifact (file or folder) between two different repository instances.
        /// 
        /// Supported scenarios:
        /// <list type="bullet">
        /// <item><description><strong>Clone file/package</strong> - Copies a file from a source instance's disabled repository into the destination instance's canary repository.</description></item>
        /// <item><description><strong>Clone version</strong> - Copies a folder from a source instance's disabled repository into the destination instance's canary repository.</description></item>
        /// <item><description><strong>Move version</strong> - Moves a folder from a source instance's infected repository into the destination instance's quarantine repository.</description></item>
        /// </list>
        /// </summary>
        /// <param name="request">
        /// The cross-instance copy package request containing source/destination instances, repositories, credentials, and file/version metadata.
        /// </param>
        /// <param name="cancellationToken">
        /// A token to observe while waiting for the asynchronous operation to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous copy or move operation.
        /// </returns>
        Task CopyCrossInstanceArtifact(CopyFileBetweenServicesCommandRequest request, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Downloads an artifact file (package or version) from the specified repository.
        /// </summary>
        /// <param name="sourceRepository">The name of the source repository.</param>
        /// <param name="repositoryPath">The path to the artifact within the repository.</param>
        /// <param name="sourceRepositoryType">The repository type (optional).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The downloaded artifact as an <see cref="HttpResponseMessage"/> for streaming.</returns>
        Task<HttpResponseMessage> DownloadArtifact(string sourceRepository, string repositoryPath, string sourceRepositoryType = null, CancellationToken cancellationToken = default);
    }
}
