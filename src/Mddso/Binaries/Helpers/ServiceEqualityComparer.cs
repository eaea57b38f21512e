/*
 * Tells whether a storage shares its location with any storage in a list, and hands each pairwise
 * comparison to JFrogServiceEqualityComparer.
 */
using Mddso.Common.Events.Discovery;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;

namespace Jalridex.Mddso.Binaries.Helpers;

internal class ServiceEqualityComparer : IServiceEqualityComparer
{
    public static bool HasSameLocation(object currentStorage,
        IEnumerable<StorageMessage> storages)
        => storages.Any(s => AreStoragesEqual(s, currentStorage));

    /// <summary>
    /// Only a JFrogStorageMessage is accepted as the current storage. Any other type throws
    /// InvalidOperationException, so a non-empty list fails instead of returning false. An empty
    /// list returns false without the type ever being checked.
    /// </summary>
    private static bool AreStoragesEqual(StorageMessage storage, object currentStorage)
    {
        return currentStorage switch
        {
            JFrogStorageMessage another => Handlers.JFrogBinary.JFrogServiceEqualityComparer
                .AreStoragesEqual(storage, another),
            _ => throw new InvalidOperationException(
                "Invalid StorageMessage type '" + currentStorage.GetType().Name +
                "' provided for service equality comparison!")
        };
    }

    /// <summary>
    /// Runs the same check through the interface; the static overload takes the current storage as
    /// an object.
    /// </summary>
    public bool HasSameLocation(StorageMessage storage, IEnumerable<StorageMessage> sameVendorTypeStorages)
        => sameVendorTypeStorages.Any(s => AreStoragesEqual(s, storage));
}
