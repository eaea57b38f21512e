/*
 * Serializable storage metadata with a required path; the constructor sets StorageProtocolType to
 * 114 before init accessors run, so an object initializer can override it.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Binaries.Models.NexusBinary;

[Serializable]
public sealed record NexusSdkObjectStorageMetadata
{
    public NexusSdkObjectStorageMetadata()
    {
        StorageProtocolType = 114;
    }

    public required string Path { get; init; }

    public int StorageProtocolType { get; init; }
}
