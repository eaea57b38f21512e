/*
 * Rejects repository-reference enumeration for JFrog binary connections: the only method throws
 * NotSupportedException instead of returning an error response, so callers get an exception
 * whatever request or credentials they pass.
 */
using Mddso.Common.Mediator.Integrations.Discovery.EnumerateReferences;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

namespace Jalridex.Mddso.Binaries.Strategies.JFrogBinary;

internal sealed class JFrogBinaryEnumerateReferencesStrategy : IEnumerateReferencesStrategy
{
	public Task<EnumerateRepositoryReferenceResponse> EnumerateReferences(EnumerateRepositositoryReferencesQueryRequest request, CredentialsMessage? credentials, CancellationToken cancellationToken)
	{
		throw new NotSupportedException("JFrog Binary SDK does not support enumerating repository references.");
	}
}
