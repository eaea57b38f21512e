/*
 * Builds a new integration client on each call, choosing the implementation by protocol type. Each
 * client gets the repository client, the HTTP client provider and its own logger, all injected
 * into the factory. The credentials are cast to the Nexus type, so credentials of any other type
 * sent with the Nexus protocol make the cast throw InvalidCastException.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Jalridex.Mddso.Binaries.Integrations;
using Jalridex.Mddso.Binaries.Models.NexusBinary;
using Jalridex.Mddso.Binaries.Services;

namespace Jalridex.Mddso.Binaries.Factories;

/// <summary>
/// Only Nexus has an integration client; any other protocol throws.
/// </summary>
internal sealed class BinaryIntegrationClientFactory(
    IRepositoryClient repositoryClient,
    IHttpClientProvider httpClientProvider,
    ILoggerFactory loggerFactory) : IBinaryIntegrationClientFactory
{
    /// <summary>
    /// Nothing is cached, so two calls with the same protocol and credentials return two separate
    /// client instances.
    /// </summary>
    public IBinaryIntegrationClient CreateClient(ProtocolType protocolType, CredentialsMessage credentials) => protocolType switch
    {
        ProtocolType.Nexus => new NexusBinaryIntegrationClient((NexusCredentialsMessage)credentials, repositoryClient,
            httpClientProvider, loggerFactory.CreateLogger<NexusBinaryIntegrationClient>()),
        _ => throw new ArgumentOutOfRangeException(nameof(protocolType), protocolType,
            $"Unsupported binary protocol type: {protocolType}")
    };
}
