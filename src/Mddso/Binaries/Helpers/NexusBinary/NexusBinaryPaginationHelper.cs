/*
 * Nexus paging helper that uses the shared logic, matching by repository Id and searching by Name.
 */
using Jalridex.Mddso.Binaries.Models.NexusBinary;

namespace Jalridex.Mddso.Binaries.Helpers.NexusBinary;

internal sealed class NexusBinaryPaginationHelper()
    : BinaryPaginationHelper<NexusRepository>(repository => repository.Id, repository => repository.Name), INexusBinaryPaginationHelper;
