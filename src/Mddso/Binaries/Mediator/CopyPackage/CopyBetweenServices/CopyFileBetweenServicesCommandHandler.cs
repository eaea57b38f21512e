/*
 * Handles a copy between servers by reusing the in-service handler's Copy routine. The client is
 * built for the request's protocol from the source credentials only, and CopyCrossInstanceArtifact
 * receives the whole request. Any exception becomes a Failure response rather than propagating.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Binaries.Factories;
using Jalridex.Mddso.Binaries.Mediator.CopyPackage.CopyInService;

namespace Jalridex.Mddso.Binaries.Mediator.CopyPackage.CopyBetweenServices;

internal sealed class CopyFileBetweenServicesCommandHandler(
    IBinaryIntegrationClientFactory binaryIntegrationClientFactory,
    ILogger<CopyFileBetweenServicesCommandHandler> logger) : IRequestHandler<CopyFileBetweenServicesCommandRequest, RpcResponse>
{
    /// <summary>
    /// The request's Path is used only in the log entry and the response message; the copy itself
    /// receives the full request.
    /// </summary>
    public Task<RpcResponse> Handle(CopyFileBetweenServicesCommandRequest request, CancellationToken cancellationToken)
        => CopyFileInServiceCommandHandler.Copy(binaryIntegrationClientFactory, logger, request.ProtocolType, request.SourceCredentials, request.Path,
            client => client.CopyCrossInstanceArtifact(request, cancellationToken));
}
