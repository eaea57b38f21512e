using System.Threading;
using System.Threading.Tasks;

namespace Jalridex.Mddso.Binaries.Services.Interfaces
{
    /// <summary>
    /// Defines the lifecycle hook responsible for executing remediation workflows within the
    /// MDDSO ecosystem.
    ///
    /// This interface provides a strongly defined contract to execute automated or on-demand
    /// remediation tasks such as artifact cleanup, file deletions, re-uploading clean versions,
    /// or initiating correction workflows triggered by event handlers or background jobs.
    /// </summary>
    public interface IRemediationService
    {
        /// <summary>
        /// Executes remediation logic once the service has started.
        /// </summary>
        /// <param name="cancellationToken">
        /// Token used to support cooperative cancellation, allowing long-running remediation
        /// operations to exit gracefully during shutdown or cancellation requests.
        /// </param>
        /// <returns>
        /// A task that completes once the remediation work has been dispatched and processed.
        /// </returns>
        Task OnStarted(CancellationToken cancellationToken = default);
    }
}
