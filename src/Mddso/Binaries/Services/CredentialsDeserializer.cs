using System.Text.Json;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.Models.NexusBinary;

namespace Jalridex.Mddso.Binaries.Services;

internal sealed class CredentialsDeserializer : ICredentialsDeserializer
{
    /// <summary>
    /// Reads the JSON as the protocol's credentials; bad JSON, or JSON of another protocol's
    /// credentials, gives false. A protocol other than JFrog and Nexus throws.
    /// </summary>
    public bool TryDeserializeCredentials(string serializedCredentials, ProtocolType protocolType, out CredentialsMessage? credentials)
    {
        try
        {
            credentials = protocolType switch
            {
                ProtocolType.JFrog => JsonSerializer.Deserialize<JFrogCredentialsMessage>(serializedCredentials),
                ProtocolType.Nexus => JsonSerializer.Deserialize<NexusCredentialsMessage>(serializedCredentials),
                _ => throw new ArgumentOutOfRangeException(nameof(protocolType), protocolType, $"Unsupported binary protocol type: {protocolType}")
            };
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException)
        {
            credentials = null;
        }

        return credentials is not null;
    }
}
