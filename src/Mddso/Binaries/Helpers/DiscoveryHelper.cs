/*
 * Builds the discovery storage message for a binary storage and chooses the concrete credentials
 * type from the protocol. Account lookup, credential deserialization and logging are handed to the
 * shared base class, and this class only decides the message shape for each protocol.
 */
using Mddso.Common.Events;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Microsoft.Extensions.Logging;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.Models.NexusBinary;
using mddso_common = Mddso.Common.Services.Interfaces.ServiceSpecific;


namespace Jalridex.Mddso.Binaries.Helpers;

internal class DiscoveryHelper(
    IReadCachedProvider<AccountDto> accountCachedProvider,
    mddso_common.ICredentialsDeserializer credentialsDeserializer,
    ILogger<DiscoveryHelper> logger)
    : DiscoveryHelperBase(accountCachedProvider, credentialsDeserializer, logger)
{

    /// <summary>
    /// ProtocolType.JFrog and ProtocolType.Nexus are the only accepted values. Any other value
    /// throws ArgumentOutOfRangeException, and the message names the rejected value.
    /// </summary>
    protected override DiscoveryStorageMessage CreateDiscoveryStorageMessage(GenericStorage storage,
        ProtocolType protocolType, mddso_common.CredentialsMessage credentials) => protocolType switch
        {
            ProtocolType.JFrog => CreateMessage<JFrogCredentialsMessage>(storage, protocolType, credentials),
            ProtocolType.Nexus => CreateMessage<NexusCredentialsMessage>(storage, protocolType, credentials),
            _ => throw new ArgumentOutOfRangeException(nameof(protocolType), protocolType,
                $"Unsupported binary protocol type: {protocolType}")
        };

    /// <summary>
    /// The cast to T throws InvalidCastException when the deserialized credentials are not the type
    /// the protocol expects, for example ProtocolType.Nexus paired with a JFrogCredentialsMessage.
    /// StorageType carries only the protocol type.
    /// </summary>
    private static DiscoveryStorageMessage<T> CreateMessage<T>(GenericStorage storage, ProtocolType protocolType,
        mddso_common.CredentialsMessage credentials)
        where T : mddso_common.CredentialsMessage => new()
        {
            Name = storage.Name,
            Credentials = (T)credentials,
            StorageType = new StorageTypeMessage
            {
                ProtocolType = protocolType
            }
        };
}
