/*
 * Handles a copy within one server as a MediatR request that answers with an RpcResponse. Handle
 * passes its protocol, credentials and path to the static Copy, which the cross-server handler
 * also calls with its own copy action. Copy parses the protocol name, asks the factory for a
 * client, runs the action on that client, and turns the outcome into a Success or a Failure
 * response. Callers therefore see failures only as responses, never as exceptions.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using MediatR;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Binaries.Factories;
using Jalridex.Mddso.Binaries.Integrations;

namespace Jalridex.Mddso.Binaries.Mediator.CopyPackage.CopyInService;

internal sealed class CopyFileInServiceCommandHandler(
    IBinaryIntegrationClientFactory binaryIntegrationClientFactory,
    ILogger<CopyFileInServiceCommandHandler> logger) : IRequestHandler<CopyFileInServiceCommandRequest, RpcResponse>
{
    public Task<RpcResponse> Handle(CopyFileInServiceCommandRequest request, CancellationToken cancellationToken)
        => Copy(binaryIntegrationClientFactory, logger, request.ProtocolType, request.Credentials, request.Path,
            client => client.CopyArtifact(request, cancellationToken));

    /// <summary>
    /// Runs the copy on the protocol's client, made with the given credentials; any failure gives a
    /// Failure response with its message.
    /// </summary>
    internal static async Task<RpcResponse> Copy(IBinaryIntegrationClientFactory factory, ILogger logger, string protocolType,
        CredentialsMessage credentials, string path, Func<IBinaryIntegrationClient, Task> copy)
    {
        // Every exception is caught, OperationCanceledException included, so a cancelled copy is
        // reported as Failure instead of being thrown.
        try
        {
            // Enum.Parse is case-sensitive: "Nexus" parses and "nexus" throws. That error, the
            // factory's refusal of a non-Nexus protocol, and the copy's own errors all end in the
            // catch.
            await copy(factory.CreateClient(Enum.Parse<ProtocolType>(protocolType), credentials));
            return new RpcResponse { Result = RpcResponse.ResultType.Success, ResponseMessage = $"Copied {path}" };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to copy {Path}", path);
            // The Failure response carries only the exception's message; the full exception goes
            // to the log.
            return new RpcResponse { Result = RpcResponse.ResultType.Failure, ResponseMessage = ex.Message };
        }
    }
}
