namespace Jalridex.Mddso.Binaries.RpcResponses;

/// <summary>
/// The Nexus repositories as they travel in the storage content of an enumeration.
/// </summary>
public sealed class EnumerateNexusContentResponse : EnumerateNexusRepositoriesResponse;
