/*
 * Builds the error text for credentials that fail to deserialize, quoting the protocol name.
 */
namespace Jalridex.Mddso.Binaries.Constants;

internal static class BinariesErrorMessages
{
    public static string UnableToDeserializeError(string protocolType)
        => $"Unable to deserialize credentials for protocol type '{protocolType}'.";
}
