/*
 * Contract for deleting one package through a caller-supplied HttpClient and answering with an
 * RpcResponse; cancellation is optional.
 */
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Binaries.Models.Remediation;

namespace Jalridex.Mddso.Binaries.Handlers.Interfaces;

internal interface IDeletePackageHandler
{
    Task<RpcResponse> Handle(DeletePackageCommandRequest request, HttpClient client, CancellationToken cancellationToken = default);
}
