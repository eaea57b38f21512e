using Mddso.Common.Helpers;
using jalridex.mdcs.common;

namespace Jalridex.Mddso.Binaries.Helpers.NexusBinary;

/// <summary>
/// Nexus asset urls under the domain; the repository may be given as "name@domain", and its
/// native id is used.
/// </summary>
internal static class NexusBinaryUrlBuilder
{
    public static string GetAssetDownloadUrl(string domain, string repository, string path)
        => UriUtils.Combine(new Uri(domain), $"repository/{MetadataHelper.GetRepoNativeId(repository)}/{path.TrimStart('/')}");

    public static string GetAssetUploadUrl(string domain, string repository)
        => UriUtils.Combine(new Uri(domain), $"service/rest/v1/components?repository={Uri.EscapeDataString(MetadataHelper.GetRepoNativeId(repository))}");
}
