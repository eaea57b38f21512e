/*
 * Deletes one package from a repository and reports the outcome as an RpcResponse. The factory
 * builds a binary integration client from the request's protocol type and credentials, and that
 * client sends the delete through the caller's HttpClient. A success status gives a Success
 * response. A non-success status or an exception gives a Failure response with a fixed message,
 * while the status code or exception goes only to the log.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Helpers;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Binaries.Factories;
using Jalridex.Mddso.Binaries.Handlers.Interfaces;
using Jalridex.Mddso.Binaries.Models.Remediation;

namespace Jalridex.Mddso.Binaries.Handlers;

internal class DeletePackageHandler : IDeletePackageHandler
{
    private readonly ILogger<DeletePackageHandler> _logger;
    private readonly IBinaryIntegrationClientFactory _binaryIntegrationClientFactory;

    public DeletePackageHandler(
        ILogger<DeletePackageHandler> logger,
        IBinaryIntegrationClientFactory binaryIntegrationClientFactory)
    {
        _logger = logger;
        _binaryIntegrationClientFactory = binaryIntegrationClientFactory;
    }

    /// <summary>
    ///     Handles a delete package request.
    ///     Deletes an element from a repository using the appropriate binary integration client based on the protocol type.
    /// </summary>
    /// <param name="request">The request object.</param>
    /// <param name="client">The HTTP client used to call the repository.</param>
    /// <param name="cancellationToken">Used to stop all processing inside of this method.</param>
    public async Task<RpcResponse> Handle(DeletePackageCommandRequest request, HttpClient client, CancellationToken cancellationToken = default)
    {
        // A token that is already cancelled throws here, before any client is built, so the caller
        // gets an exception instead of a Failure response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Errors from building the client and from the delete call both land in the catch
            // blocks below. The using disposes the response once this method returns.
            using var result = await _binaryIntegrationClientFactory.CreateClient(request.ProtocolType, request.Credentials)
                .DeleteArtifact(request, client, cancellationToken);

            if (result.IsSuccessStatusCode)
            {
                _logger.LogInformation("Successfully completed deletion for package located at: {RepositoryName}{PackagePath}",
                request.RepositoryKey, request.Path);

                return new RpcResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    ResponseMessage = "Package Deletion completed successfully"
                };
            }

            // The status code is only logged and is not passed back in the response message.
            _logger.LogError("Failed to delete package located at: {RepositoryName}{PackagePath}. StatusCode: {StatusCode}",
                request.RepositoryKey, request.Path, result.StatusCode);

            return new RpcResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage = "Failed to delete package"
            };
        }
        catch (ArgumentException ex)
        {
            // Subclasses such as ArgumentNullException also end here.
            _logger.LogError(ex, "Invalid numbers of arguments for deleting a package: Path:{Path} , Repository:{RepositoryKey}",
                request.Path, request.RepositoryKey);

            return ErrorResponse("Invalid numbers of arguments for deleting a package");
        }
        catch (Exception ex)
        {
            // Every other exception, including an OperationCanceledException raised during the
            // delete, becomes a Failure response instead of propagating.
            _logger.LogError(ex, "Unexpected error occured while deleting package: {Path} in Repository {RepositoryKey}",
                request.Path, request.RepositoryKey);

            return ErrorResponse("Unexpected error occured while deleting package");
        }
    }

    private static RpcResponse ErrorResponse(string responseMessage)
    {
        return new RpcResponse
        {
            Result = RpcResponse.ResultType.Failure,
            ResponseMessage = responseMessage
        };
    }
}
