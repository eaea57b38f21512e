/*
 * Contract for running discovery on one scan's storage data, with the JFrog operator passed on
 * each call, and returning finished-discovery information.
 */
using Mddso.Common.Events.Discovery;
using Jalridex.Mddso.Binaries.Handlers.JFrogBinary.Interfaces;

namespace Jalridex.Mddso.Binaries.Handlers.Interfaces;

public interface IDiscoveryHandler
{
    Task<DiscoveryRequestFinishedInformation> Handle(IJFrogOperator jFrogOperator, DiscoveryData discoveryData, CancellationToken cancellationToken = default);
}
