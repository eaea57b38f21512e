/*
 * Registers the binaries module's services with dependency injection through AddBinaries, which
 * returns the same collection for chaining. Protocol-specific strategies are keyed by
 * ProtocolType, so one interface holds a JFrog and a Nexus implementation side by side. Helpers,
 * operators and handlers are plain scoped registrations.
 */
using Microsoft.Extensions.DependencyInjection;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Jalridex.Mddso.Binaries.Factories;
using Jalridex.Mddso.Binaries.Handlers;
using Jalridex.Mddso.Binaries.Handlers.Interfaces;
using Jalridex.Mddso.Binaries.Handlers.JFrogBinary;
using Jalridex.Mddso.Binaries.Handlers.JFrogBinary.Interfaces;
using Jalridex.Mddso.Binaries.Handlers.NexusBinary;
using Jalridex.Mddso.Binaries.Handlers.NexusBinary.Interfaces;
using Jalridex.Mddso.Binaries.Helpers;
using Jalridex.Mddso.Binaries.Helpers.JFrogBinary;
using Jalridex.Mddso.Binaries.Helpers.NexusBinary;
using Jalridex.Mddso.Binaries.Integrations;
using Jalridex.Mddso.Binaries.Services;
using Jalridex.Mddso.Binaries.Strategies.JFrogBinary;
using Jalridex.Mddso.Binaries.Strategies.NexusBinary;

namespace Jalridex.Mddso.Binaries;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the binaries module: its strategies keyed by protocol, its helpers, operators and
    /// handlers, the MediatR handlers of this assembly, and the named HTTP clients of the delete
    /// pipeline. The host registers its own part beside it.
    /// </summary>
    public static IServiceCollection AddBinaries(this IServiceCollection services)
    {
        // A keyed service is found only by its key, as in
        // GetRequiredKeyedService<ITestConnectionStrategy>(ProtocolType.Nexus); a plain GetService
        // of the interface does not see keyed registrations.
        services.AddKeyedScoped<ITestConnectionStrategy, JFrogBinaryTestConnectionStrategy>(ProtocolType.JFrog);
        services.AddKeyedScoped<ITestConnectionStrategy, NexusBinaryTestConnectionStrategy>(ProtocolType.Nexus);
        services.AddKeyedScoped<IEnumerateStorageContentStrategy, JFrogBinaryEnumerateStorageContentStrategy>(ProtocolType.JFrog);
        services.AddKeyedScoped<IEnumerateStorageContentStrategy, NexusBinaryEnumerateStorageContentStrategy>(ProtocolType.Nexus);
        services.AddKeyedScoped<IEnumerateWorkspaceStrategy, JFrogBinaryEnumerateWorkspaceStrategy>(ProtocolType.JFrog);
        services.AddKeyedScoped<IEnumerateWorkspaceStrategy, NexusBinaryEnumerateWorkspaceStrategy>(ProtocolType.Nexus);
        // Only the JFrog key is registered for references, so GetRequiredKeyedService with
        // ProtocolType.Nexus throws.
        services.AddKeyedScoped<IEnumerateReferencesStrategy, JFrogBinaryEnumerateReferencesStrategy>(ProtocolType.JFrog);

        // RepositoryClient's constructor needs an IHttpClientProvider, which AddHostStandIns
        // registers as a singleton.
        services.AddScoped<IRepositoryClient, RepositoryClient>();
        services.AddScoped<IJFrogBinaryPaginationHelper, JFrogBinaryPaginationHelper>();
        services.AddScoped<INexusBinaryPaginationHelper, NexusBinaryPaginationHelper>();
        services.AddScoped<IJFrogOperator, JFrogOperator>();
        services.AddScoped<INexusOperator, NexusOperator>();
        services.AddScoped<IJFrogDiscoveryHelper, JFrogDiscoveryHelper>();
        services.AddScoped<IDiscoveryHandler, JFrogBinaryRegularDiscoveryHandler>();
        services.AddScoped<IJFrogRegistryApiEndpointBuilder, JFrogRegistryApiEndpointBuilder>();
        // Registered under the abstract base, so consumers ask for DiscoveryHelperBase and get
        // DiscoveryHelper.
        services.AddScoped<DiscoveryHelperBase, DiscoveryHelper>();
        services.AddScoped<IProtocolValidator, ProtocolValidator>();
        services.AddScoped<IServiceCapabilityResolver, ServiceCapabilityResolver>();
        services.AddScoped<IServiceEqualityComparer, ServiceEqualityComparer>();
        services.AddScoped<ICredentialsDeserializer, CredentialsDeserializer>();
        services.AddScoped<IBinaryIntegrationClientFactory, BinaryIntegrationClientFactory>();
        services.AddScoped<IDeletePackageHandler, DeletePackageHandler>();

        // Adds every MediatR handler in this assembly without listing them here; handlers in other
        // assemblies need their own registration.
        services.AddMediatR(configuration => configuration.RegisterServicesFromAssembly(typeof(ServiceCollectionExtensions).Assembly));

        // Named clients for IHttpClientFactory.CreateClient; an unregistered name still returns a
        // client, with default settings, so a misspelt name quietly gets the default setup.
        services.AddHttpClient("SecureClient");
        // This client's primary handler accepts every server certificate, so certificate
        // validation failures do not fail its requests.
        services.AddHttpClient("InsecureClient").ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
        });
        return services;
    }
}
