using Mddso.Common.Models.Pagination;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Binaries.Models.NexusBinary;

namespace Jalridex.Mddso.Binaries.RpcResponses;

/// <summary>
/// One page of Nexus repositories, with the pagination and prioritized list that the next page
/// starts from.
/// </summary>
public class EnumerateNexusRepositoriesResponse : RpcResponse
{
    public IReadOnlyList<NexusRepository> Repositories { get; set; } = [];
    public Pagination? Pagination { get; set; }
    public List<PrioritizedRepositories>? PrioritizedRepositories { get; set; }
}
