/*
 * Contract for building a registry url from the endpoint kind, repository, path and domain.
 */
namespace Jalridex.Mddso.Binaries.Helpers;

public interface IJFrogRegistryApiEndpointBuilder
{
    string BuildUrl(RegistryEndpointType endpointType, string repositoryName, string artifactPath, string domain);
}
