/*
 * Serializable record pairing a required storage path with a protocol type number that defaults to
 * a fixed constant.
 */
using System;

namespace Jalridex.Mddso.Binaries.Models.JFrogBinary
{
    [Serializable]
    public sealed record JFrogSdkObjectStorageMetadata
    {
        private const int JFrogSdkProtocolType = 106;

        public JFrogSdkObjectStorageMetadata()
        {
            StorageProtocolType = JFrogSdkProtocolType;
        }

        public required string Path { get; init; }

        /// <summary>
        /// An object initializer can still replace the constructor's default, because init setters
        /// run after the constructor.
        /// </summary>
        public int StorageProtocolType { get; init; }
    }
}
