/*
 * Declares what the binary integration offers: file download and upload for the JFrog and Nexus
 * protocol types. Each call returns a new list.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;

namespace Jalridex.Mddso.Binaries.Integrations;

internal class ServiceCapabilityResolver : IServiceCapabilityResolver
{
    public List<ServiceCapability> GetSupportedCapabilities()
    {
        return
        [
            ServiceCapability.DownloadFiles,
            ServiceCapability.UploadFiles
        ];
    }

    public List<ProtocolType> GetSupportedProtocolTypes()
    {
        return
        [
            ProtocolType.JFrog,
            ProtocolType.Nexus
        ];
    }
}
