using Mddso.Common.Events.Discovery;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;

namespace Jalridex.Mddso.Binaries.Handlers.JFrogBinary;

internal static class JFrogServiceEqualityComparer
{
    /// <summary>
    /// Two JFrog storages are at the same location when their server urls agree, ignoring case and
    /// a trailing '/'.
    /// </summary>
    public static bool AreStoragesEqual(StorageMessage storage, JFrogStorageMessage another)
        => storage is JFrogStorageMessage jFrogStorage
           && string.Equals(jFrogStorage.ServerUrl.TrimEnd('/'), another.ServerUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
}
