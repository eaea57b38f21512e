/*
 * Turns a Nexus storage-content request into one page of repositories. EnumerateStorageContent
 * checks that the credentials are Nexus ones, delegates to EnumerateRepositories and wraps the
 * result as a JSON object in the RPC response. EnumerateRepositories fetches every repository
 * through the repository client, maps and search-filters them, then returns the whole filtered
 * list when there is no pagination, or builds a page. A page holds validated prioritized (scanned)
 * repositories first, then more filled in by FetchPaginatedRepositories from an integer cursor
 * into the filtered list. The prioritized list is narrowed by each validation step and returned
 * with the page so it can come back with the next request.
 */
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Helpers;
using Mddso.Common.Models.Pagination;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Binaries.Exceptions;
using Jalridex.Mddso.Binaries.Helpers.NexusBinary;
using Jalridex.Mddso.Binaries.Models;
using Jalridex.Mddso.Binaries.Models.NexusBinary;
using Jalridex.Mddso.Binaries.RpcResponses;
using Jalridex.Mddso.Binaries.Services;

namespace Jalridex.Mddso.Binaries.Strategies.NexusBinary;

internal sealed class NexusBinaryEnumerateStorageContentStrategy : IEnumerateStorageContentStrategy
{
	private readonly IRepositoryClient _repositoryService;
	private readonly INexusBinaryPaginationHelper _nexusBinaryPaginationHelper;
	private readonly RepositoryHelper _repositoryHelper;
	private readonly ILogger<NexusBinaryEnumerateStorageContentStrategy> _logger;

	public NexusBinaryEnumerateStorageContentStrategy(IRepositoryClient repositoryService, INexusBinaryPaginationHelper nexusBinaryPaginationHelper, RepositoryHelper repositoryHelper, ILogger<NexusBinaryEnumerateStorageContentStrategy> logger)
	{
		_repositoryService = repositoryService;
		_nexusBinaryPaginationHelper = nexusBinaryPaginationHelper;
		_repositoryHelper = repositoryHelper;
		_logger = logger;
	}

	/// <summary>
	/// Failures come back as Error responses, not exceptions: wrong credentials, or any non-success
	/// from EnumerateRepositories. Only cancellation and exceptions that EnumerateRepositories does
	/// not catch escape.
	/// </summary>
	public async Task<EnumerateStorageContentRpcResponse> EnumerateStorageContent(
		StorageMessage storageMessage,
		EnumerateStorageContentEvent enumerateStorageContentEvent,
		CredentialsMessage? credentialMessage = null,
		CancellationToken cancellationToken = default
	)
	{
		cancellationToken.ThrowIfCancellationRequested();
		// A null credentials message also fails this type test and takes the error path.
		if (credentialMessage is not NexusCredentialsMessage nexusCredentialsMessage)
		{
			_logger.LogError("Invalid credentials type for Nexus Binary enumerate storage content.");
			return new EnumerateStorageContentRpcResponse
			{
				Result = RpcResponse.ResultType.Error,
				ResponseMessage = "Invalid credentials type for Nexus Binary."
			};
		}

		EnumerateNexusRepositoriesResponse enumerateRepositoriesResponse = await EnumerateRepositories(
				nexusCredentialsMessage,
				storageMessage.Name,
				storageMessage.Id,
				enumerateStorageContentEvent.Search,
				enumerateStorageContentEvent.Pagination,
				enumerateStorageContentEvent.PrioritizedRepositories,
				cancellationToken
			);
		// Empty-list, no-repositories and caught-exception errors from EnumerateRepositories all
		// end here, and their message is passed on when one is set.
		if (enumerateRepositoriesResponse.Result != RpcResponse.ResultType.Success)
		{
			_logger.LogError("The Nexus repositories could not be enumerated.");
			return new EnumerateStorageContentRpcResponse
			{
				Result = RpcResponse.ResultType.Error,
				ResponseMessage = enumerateRepositoriesResponse.ResponseMessage ?? "Failed to retrieve repositories while enumerating Nexus Binary storage!"
			};
		}

		EnumerateStorageContentRpcResponse enumerateStorageContentRpcResponse = new()
		{
			Result = RpcResponse.ResultType.Success
		};

		// The page data goes out as a JSON object serialized from EnumerateNexusContentResponse,
		// not as typed fields on the RPC response.
		enumerateStorageContentRpcResponse.Content = System.Text.Json.Nodes.JsonObject.Create(
			JsonSerializer.SerializeToElement(new EnumerateNexusContentResponse
			{
				Result = RpcResponse.ResultType.Success,
				ResponseMessage = enumerateRepositoriesResponse.ResponseMessage,
				Repositories = enumerateRepositoriesResponse.Repositories,
				Pagination = enumerateRepositoriesResponse.Pagination,
				PrioritizedRepositories = enumerateRepositoriesResponse.PrioritizedRepositories
			})
		);

		return enumerateStorageContentRpcResponse;
	}

	/// <summary>
	/// Returns the whole filtered list when pagination is null, otherwise one page plus the next
	/// pagination and the remaining prioritized list.
	/// </summary>
	public async Task<EnumerateNexusRepositoriesResponse> EnumerateRepositories(
		NexusCredentialsMessage nexusCredentials,
		string? connectionName,
		string? connectionId,
		string? search,
		Pagination? pagination,
		List<PrioritizedRepositories>? prioritizedRepositories,
		CancellationToken cancellationToken = default
	)
	{
		cancellationToken.ThrowIfCancellationRequested();
		try
		{
			// The credentials' domain is used as the base URL and set on each mapped repository
			// together with the connection name.
			var baseUrl = nexusCredentials.Domain;
			List<NexusRepositoryDto>? repositories = await _repositoryService.GetRepositories(nexusCredentials, cancellationToken);
			// A null list from the client is treated as empty here, but the null is still checked
			// below to choose the message.
			List<NexusRepository> remoteRepositories = (repositories ?? []).Select(repositoryDto => repositoryDto.ToNexusRepository(connectionName, baseUrl)).ToList();
			// No repositories is an error either way; a null client result reads as a failed
			// fetch, an empty one as an account with no accessible repositories.
			if (remoteRepositories.Count == 0)
			{
				return new EnumerateNexusRepositoriesResponse
				{
					Result = RpcResponse.ResultType.Error,
					ResponseMessage = repositories == null
						? "Failed to retrieve repositories. Please check your connection and try again."
						: "No repositories found in the connected account. Please verify the account has accessible repositories.",
					Repositories = Array.Empty<NexusRepository>()
				};
			}

			// Search filtering comes before counting, so totalRepositories and every cursor index
			// refer to the filtered list, not the full one.
			List<NexusRepository> filteredRepositories = _nexusBinaryPaginationHelper.GetSearchRepositories(remoteRepositories, search);
			int totalRepositories = filteredRepositories.Count;
			// Without pagination there is no cursor or prioritized handling; a message is set only
			// when a search matched nothing.
			if (pagination == null)
			{
				return new EnumerateNexusRepositoriesResponse
				{
					Result = RpcResponse.ResultType.Success,
					ResponseMessage = search != null && totalRepositories == 0
						? "No repositories match your search criteria. Please try different search terms."
						: null,
					Repositories = filteredRepositories
				};
			}

			// A missing page size counts as zero requested items.
			ushort numberOfRequestedItems = pagination.PageSize ?? 0;
			// A search discards any prioritized list. Otherwise the caller's list is used, or,
			// when none is given, scanned repositories are fetched for the connection id, with
			// null passed as an empty string.
			prioritizedRepositories = search != null ? [] : (prioritizedRepositories ?? await _repositoryHelper.GetScannedRepositories(connectionId ?? "", cancellationToken, false));
			ValidationResult<NexusRepository> validationResult = _nexusBinaryPaginationHelper.GetValidatedScannedRepositories(prioritizedRepositories, filteredRepositories, numberOfRequestedItems);
			List<NexusRepository> validatedScannedRepositories = validationResult.Repositories;
			prioritizedRepositories = validationResult.PrioritizedRepositories;
			// Validated scanned repositories fill the page first; e.g. page size 10 with 4
			// validated leaves 6 to take from the filtered list.
			numberOfRequestedItems -= (ushort)validatedScannedRepositories.Count;
			// When scanned repositories fill the page, the cursor passed on is null, and the page
			// counts as last only if it holds every filtered repository.
			if (numberOfRequestedItems == 0)
				return new EnumerateNexusRepositoriesResponse
				{
					Result = RpcResponse.ResultType.Success,
					Repositories = validatedScannedRepositories,
					Pagination = PaginationHelper.CreateNextPagination(pagination, ObjectHashHelper.ComputeObjectHash(prioritizedRepositories), null, validatedScannedRepositories.Count == totalRepositories),
					PrioritizedRepositories = prioritizedRepositories
				};
			// The incoming cursor is where FetchPaginatedRepositories resumes in the filtered
			// list.
			var paginationProps = new PaginationProps
			{
				NumberOfRequestedItems = numberOfRequestedItems,
				PrioritizedRepositories = prioritizedRepositories,
				Pagination = pagination,
				Cursor = pagination.Cursor
			};

			return FetchPaginatedRepositories(paginationProps, validatedScannedRepositories, filteredRepositories);
		}
		catch (BinaryServiceException ex)
		{
			// Both catch blocks only log and then fall through to the generic error response
			// below; other exception types, including cancellation, reach the caller.
			_logger.LogError(ex, "{ErrorMessage}", ex.Message);
		}
		catch (Exception ex) when (ex is HttpRequestException or JsonException)
		{
			string exType = ex is HttpRequestException ? "HTTP request" : "JSON deserialization";
			_logger.LogError(ex, "{ExType} error occurred", exType);
		}

		return new EnumerateNexusRepositoriesResponse
		{
			Result = RpcResponse.ResultType.Error,
			ResponseMessage = "Failed to retrieve repositories. Please check your connection and try again.",
			Repositories = Array.Empty<NexusRepository>()
		};
	}

	/// <summary>
	/// Walks allRepositories from the cursor in slices, keeping only repositories that pass
	/// validation against the prioritized list, until the page is full or the list ends.
	/// </summary>
	private static EnumerateNexusRepositoriesResponse FetchPaginatedRepositories(PaginationProps paginationProps, List<NexusRepository> validatedScannedRepositories, List<NexusRepository> allRepositories)
	{
		ushort numberOfRequestedItems = paginationProps.NumberOfRequestedItems;
		Pagination? pagination = paginationProps.Pagination;
		// A null or non-numeric cursor starts again at index 0.
		int currentIndex = int.TryParse(pagination?.Cursor, out var parsedCursor) ? parsedCursor : 0;
		List<PrioritizedRepositories>? prioritizedRepositories = paginationProps.PrioritizedRepositories;
		bool isLastResult = false;
		// Starts from a copy of the scanned repositories, so they come first in the page.
		List<NexusRepository> allValidRepositories = new(validatedScannedRepositories);
		// E.g. 5 requested, cursor "10", 12 repositories: Skip(10).Take(5) gives 2, currentIndex
		// becomes 12, isLastResult is true and the loop ends.
		while (numberOfRequestedItems > 0 && !isLastResult)
		{
			var repositoriesSlice = allRepositories.Skip(currentIndex).Take(numberOfRequestedItems).ToList();
			var repositoriesToValidate = repositoriesSlice
				.Select(repository => new RepositoriesToValidate<NexusRepository>
				{
					Repository = repository,
					Id = MetadataHelper.GetRepoNativeId(repository.Id)
				})
				.ToList();
			// Each validation pass returns both the accepted repositories and a narrowed
			// prioritized list, which the next pass uses.
			ValidationResult<NexusRepository> validationResult = RepositoryHelper.GetValidatedRepositories(prioritizedRepositories, repositoriesToValidate);
			allValidRepositories.AddRange(validationResult.Repositories);
			prioritizedRepositories = validationResult.PrioritizedRepositories;
			numberOfRequestedItems -= (ushort)validationResult.Repositories.Count;
			// The cursor moves by the slice size, not by the accepted count, so rejected
			// repositories are not read again on later pages.
			currentIndex += repositoriesToValidate.Count;
			isLastResult = currentIndex >= allRepositories.Count;
		}

		// The next cursor is currentIndex as a decimal string, which FetchPaginatedRepositories
		// parses on the next call.
		return new EnumerateNexusRepositoriesResponse
		{
			Result = RpcResponse.ResultType.Success,
			Repositories = allValidRepositories,
			Pagination = PaginationHelper.CreateNextPagination(pagination, ObjectHashHelper.ComputeObjectHash(prioritizedRepositories), currentIndex.ToString(), isLastResult),
			PrioritizedRepositories = prioritizedRepositories
		};
	}
}
