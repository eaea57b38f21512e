/*
 * Contract for listing every asset of one Nexus repository, read with the given Nexus credentials.
 */
using Jalridex.Mddso.Binaries.Models.NexusBinary;

namespace Jalridex.Mddso.Binaries.Handlers.NexusBinary.Interfaces;

public interface INexusOperator
{
    Task<List<NexusAsset>> GetAllAssetsForRepository(NexusCredentialsMessage nexusCredentials, string repositoryName, CancellationToken cancellationToken = default);
}
