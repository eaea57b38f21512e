/*
 * Names the kinds of registry endpoint that a url builder can produce.
 */
namespace Jalridex.Mddso.Binaries.Helpers;

public enum RegistryEndpointType
{
    Artifact,
    Aql,
    Repository,
    Download,
    Upload
}
