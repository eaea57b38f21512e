/*
 * Rejects workspace enumeration for Nexus binary connections: the only method throws
 * NotSupportedException instead of returning an error response, whatever credentials it is given.
 */
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

namespace Jalridex.Mddso.Binaries.Strategies.NexusBinary;

internal sealed class NexusBinaryEnumerateWorkspaceStrategy : IEnumerateWorkspaceStrategy
{
	public Task<EnumerateStorageResourcesResponse> EnumerateWorkspaces(CredentialsMessage credentialMessage)
	{
		throw new NotSupportedException("Nexus Binary SDK does not support enumerating workspaces.");
	}
}
