/*
 * Checks Nexus connection credentials by asking the repository client for the repository list and
 * counting a non-empty list as valid. TestConnection requires Nexus credentials and a service name
 * on the request, then calls ValidateNexusCredentials and maps its answer to Success or Error.
 * Exceptions raised inside its try block become an Unknown result whose message includes the
 * exception text. ValidateNexusCredentials handles client failures itself, logging them and
 * returning false.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Binaries.Models.NexusBinary;
using Jalridex.Mddso.Binaries.Services;

namespace Jalridex.Mddso.Binaries.Strategies.NexusBinary;

internal class NexusBinaryTestConnectionStrategy : ITestConnectionStrategy
{
	private readonly IRepositoryClient _repositoryService;
	private readonly ILogger<NexusBinaryTestConnectionStrategy> _logger;

	public NexusBinaryTestConnectionStrategy(IRepositoryClient repositoryService, ILogger<NexusBinaryTestConnectionStrategy> logger)
	{
		_repositoryService = repositoryService;
		_logger = logger;
	}

	public async Task<TestConnectionCommandResponse> TestConnection(TestConnectionCommandRequest request, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		// This cast runs before the try block, so wrong or null credentials throw to the caller
		// instead of becoming an Unknown response.
		NexusCredentialsMessage nexusCredentials = request.Credentials as NexusCredentialsMessage ?? throw new InvalidOperationException("Invalid credentials type for Nexus.");
		try
		{
			// The service check comes before any call to the repository client.
			if (request.Service == null)
			{
				_logger.LogError("Could not retrieve Service name based on the given credentials during connection update");
				return new TestConnectionCommandResponse
				{
					Result = RpcResponse.ResultType.Error,
					ResponseMessage = "Could not retrieve Service name based on the given credentials during connection update"
				};
			}

			bool isValidNexusCredentials = await ValidateNexusCredentials(nexusCredentials, cancellationToken);
			// Invalid credentials give Error with no response message.
			return new TestConnectionCommandResponse
			{
				Result = isValidNexusCredentials
					? RpcResponse.ResultType.Success
					: RpcResponse.ResultType.Error
			};
		}
		catch (Exception ex)
		{
			// ValidateNexusCredentials catches client errors itself, so this mostly sees
			// exceptions such as the cancellation check at its start.
			_logger.LogError(ex, "Unexpected error occured when trying to validate Nexus service credentials.");
			return new TestConnectionCommandResponse
			{
				Result = RpcResponse.ResultType.Unknown,
				ResponseMessage = $"Unexpected error occured when trying to validate Nexus service credentials. Error: {ex.Message}"
			};
		}
	}

	/// <summary>
	/// Returns true only when the client returns at least one repository; any failure counts as
	/// invalid, not as an exception.
	/// </summary>
	public async Task<bool> ValidateNexusCredentials(NexusCredentialsMessage nexusCredentials, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();
		try
		{
			List<NexusRepositoryDto>? repositories = await _repositoryService.GetRepositories(nexusCredentials, cancellationToken);
			// A null list makes the lifted comparison false, so null and empty lists are both
			// invalid.
			return repositories?.Count > 0;
		}
		catch (Exception ex)
		{
			// Every exception here, including a cancellation raised inside GetRepositories, is
			// logged and reported as invalid credentials.
			_logger.LogError(ex, "An error occurred while validating Nexus credentials. Exception details: {ExceptionDetails}", ex.Message);
			return false;
		}
	}
}
