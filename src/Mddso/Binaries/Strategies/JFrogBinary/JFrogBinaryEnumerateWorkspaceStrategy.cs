/*
 * Refuses workspace enumeration for JFrog binaries by throwing NotSupportedException on every
 * call.
 */
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

namespace Jalridex.Mddso.Binaries.Strategies.JFrogBinary;
internal sealed class JFrogBinaryEnumerateWorkspaceStrategy : IEnumerateWorkspaceStrategy
{
    public Task<EnumerateStorageResourcesResponse> EnumerateWorkspaces(CredentialsMessage credentialMessage)
    {
        throw new NotSupportedException("JFrog Binary SDK does not support enumerating workspaces.");
    }
}
