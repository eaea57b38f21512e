using System.Threading;
using System.Threading.Tasks;

namespace Jalridex.Mddso.Binaries.Services.Interfaces
{
    /// <summary>
    /// Defines the lifecycle hook responsible for processing webhook-driven security
    /// events and repository actions within the MDDSO runtime environment.
    ///
    /// This interface provides a structured contract to execute webhook workflows,
    /// including processing packages, resolving security metadata, performing repository
    /// operations (quarantine, cleanup, revert), and publishing result events.
    /// </summary>
    public interface IWebhookService
    {
        /// <summary>
        /// Executes webhook event processing once the service has started.
        /// </summary>
        /// <param name="cancellationToken">
        /// Token used to support cooperative cancellation, allowing graceful shutdown
        /// of long-running or remote operations.
        /// </param>
        /// <returns>
        /// A task that completes once the webhook processing has finished.
        /// </returns>
        Task OnStarted(CancellationToken cancellationToken = default);
    }
}
