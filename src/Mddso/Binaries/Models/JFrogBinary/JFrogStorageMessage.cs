/*
 * Storage message that adds the server URL, empty until set.
 */
using Mddso.Common.Events.Discovery;

namespace Jalridex.Mddso.Binaries.Models.JFrogBinary;

public class JFrogStorageMessage : StorageMessage
{
    public string ServerUrl { get; set; } = "";
}
