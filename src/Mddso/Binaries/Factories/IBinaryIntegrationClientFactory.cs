/*
 * Contract for making a binary integration client for a protocol type from that protocol's
 * credentials.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Jalridex.Mddso.Binaries.Integrations;

namespace Jalridex.Mddso.Binaries.Factories;

internal interface IBinaryIntegrationClientFactory
{
    IBinaryIntegrationClient CreateClient(ProtocolType protocolType, CredentialsMessage credentials);
}
