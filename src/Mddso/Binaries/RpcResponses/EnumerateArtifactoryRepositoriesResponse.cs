using Mddso.Common.Models.Pagination;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;

namespace Jalridex.Mddso.Binaries.RpcResponses;

/// <summary>
/// One page of Artifactory repositories, with the pagination and prioritized list that the next
/// page starts from.
/// </summary>
public class EnumerateArtifactoryRepositoriesResponse : RpcResponse
{
    public List<JFrogArtifactoryRepository> Repositories { get; set; } = [];
    public Pagination? Pagination { get; set; }
    public List<PrioritizedRepositories>? PrioritizedRepositories { get; set; }
}
