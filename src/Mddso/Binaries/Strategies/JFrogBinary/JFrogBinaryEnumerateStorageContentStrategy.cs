/*
 * Lists the repositories reachable with a JFrog access-token credential and returns one page of
 * them. The page goes into the RPC Content as a serialized
 * EnumerateArtifactoryRepositoriesResponse. EnumerateStorageContent fetches and maps every
 * repository, filters the list by the search text, and then takes one of two paths. Without
 * pagination it returns the whole filtered list. With pagination it fills the page first from
 * previously scanned or prioritized repositories and then hands off to FetchPaginatedRepositories,
 * which walks the filtered list with an integer cursor. The remaining prioritized list travels
 * between pages in the response, and a hash of it is placed in the next pagination object.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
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
using Jalridex.Mddso.Binaries.Helpers.JFrogBinary;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.RpcResponses;
using Jalridex.Mddso.Binaries.Services;

namespace Jalridex.Mddso.Binaries.Strategies.JFrogBinary;
internal class JFrogBinaryEnumerateStorageContentStrategy : IEnumerateStorageContentStrategy
{
    private readonly IRepositoryClient _jFrogRepositoryService;
    private readonly IJFrogBinaryPaginationHelper _jFrogPaginationHelper;
    private readonly RepositoryHelper _repositoryHelper;
    private readonly ILogger<JFrogBinaryEnumerateStorageContentStrategy> _logger;

    public JFrogBinaryEnumerateStorageContentStrategy(IRepositoryClient jFrogRepositoryService, IJFrogBinaryPaginationHelper jFrogPaginationHelper, RepositoryHelper repositoryHelper, ILogger<JFrogBinaryEnumerateStorageContentStrategy> logger)
    {
        _jFrogRepositoryService = jFrogRepositoryService;
        _jFrogPaginationHelper = jFrogPaginationHelper;
        _repositoryHelper = repositoryHelper;
        _logger = logger;
    }

    /// <summary>
    /// The credential must be a JFrogAccessTokenTypeCredentialsMessage. Anything else, including
    /// null, gets an Error response without any call to the repository client. Cancellation checked
    /// here propagates to the caller, because it sits outside the try block.
    /// </summary>
    public async Task<EnumerateStorageContentRpcResponse> EnumerateStorageContent(StorageMessage storageMessage, EnumerateStorageContentEvent enumerateStorageContentEvent, CredentialsMessage? credentialMessage = default, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (credentialMessage is not JFrogAccessTokenTypeCredentialsMessage jfrogCredential)
        {
            _logger.LogError("Invalid credentials type for JFrogBinary storage content enumeration");
            return new EnumerateStorageContentRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = "Invalid credentials type for JFrogBinary storage content enumeration"
            };
        }

        try
        {
            var pagination = enumerateStorageContentEvent.Pagination;
            var search = enumerateStorageContentEvent.Search;
            var connectionName = storageMessage.Name;
            var serviceId = storageMessage.Id;

            var result = await _jFrogRepositoryService.GetRepositories(jfrogCredential, cancellationToken);
            // A null result from GetRepositories is treated as an empty list. Each DTO is mapped
            // with the storage's name as its connection name.
            List<JFrogArtifactoryRepository> allRepositories = [.. (result ?? []).Select(repositoryDto => repositoryDto.ToJFrogRepository(connectionName))];

            if (allRepositories.Count == 0)
            {
                // Both null and empty results give an Error, but the message tells them apart:
                // null means retrieval failed, and an empty list means the account has no
                // repositories.
                var emptyResult = new EnumerateStorageContentRpcResponse
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseMessage = result == null
                        ? "Failed to retrieve repositories. Please check your connection and try again."
                        : "No repositories found in the connected account. Please verify the account has accessible repositories."
                };
                // Content still carries an inner response marked Success with an empty repository
                // list, even though the outer result is Error.
                emptyResult.Content = JsonObject.Create(JsonSerializer.SerializeToElement(new EnumerateArtifactoryRepositoriesResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    Repositories = []
                }));
                return emptyResult;
            }

            var repositories = _jFrogPaginationHelper.GetSearchRepositories(allRepositories, search);
            var totalRepositories = repositories.Count;

            // Without pagination, the full filtered list goes back in one response with no
            // Pagination or PrioritizedRepositories. A message is attached only when a search was
            // given and nothing matched.
            if (pagination == null)
            {
                var responseMessage = search != null && totalRepositories == 0
                    ? "No repositories match your search criteria. Please try different search terms."
                    : null;
                var nonPaginatedResult = new EnumerateStorageContentRpcResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    ResponseMessage = responseMessage
                };
                nonPaginatedResult.Content = JsonObject.Create(JsonSerializer.SerializeToElement(new EnumerateArtifactoryRepositoriesResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    Repositories = repositories
                }));
                return nonPaginatedResult;
            }

            // A missing PageSize counts as zero requested items, which leads straight to the
            // scanned-only branch below.
            var numberOfRequestedItems = pagination.PageSize ?? 0;
            // With an active search, prioritization is skipped by using an empty list. Otherwise
            // the event's list is used, falling back to the repositories already scanned for this
            // service id.
            var prioritizedRepositories = search != null ? [] : enumerateStorageContentEvent.PrioritizedRepositories ??
                await _repositoryHelper.GetScannedRepositories(serviceId, cancellationToken);

            // Validate scanned repositories against search/pagination and update request
            var validated = _jFrogPaginationHelper.GetValidatedScannedRepositories(prioritizedRepositories, repositories, numberOfRequestedItems, connectionName);
            var validatedScannedRepositories = validated.Repositories;
            prioritizedRepositories = validated.PrioritizedRepositories;
            // Scanned repositories count toward the page size. For example, a page size of 20 with
            // 5 validated scanned repositories leaves 15 to fill from the cursor walk.
            numberOfRequestedItems -= (ushort)validatedScannedRepositories.Count;

            // If all requested items were satisfied by scanned repositories, return early
            if (numberOfRequestedItems == 0)
            {
                var nextPriorityToHash = ObjectHashHelper.ComputeObjectHash(prioritizedRepositories);
                // This is the last page only when the scanned repositories alone cover the whole
                // filtered list. The cursor passed on is null because no cursor walk took place.
                var isLastPage = validatedScannedRepositories.Count == totalRepositories;
                var nextPagination = PaginationHelper.CreateNextPagination(pagination, nextPriorityToHash, null, isLastPage);
                var scannedOnlyResult = new EnumerateStorageContentRpcResponse
                {
                    Result = RpcResponse.ResultType.Success
                };
                scannedOnlyResult.Content = JsonObject.Create(JsonSerializer.SerializeToElement(new EnumerateArtifactoryRepositoriesResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    Repositories = validatedScannedRepositories,
                    Pagination = nextPagination,
                    PrioritizedRepositories = prioritizedRepositories
                }));
                return scannedOnlyResult;
            }

            // Bundles the remaining item count, the updated prioritized list and the incoming
            // cursor for the cursor walk.
            var paginationProps = new PaginationProps
            {
                NumberOfRequestedItems = numberOfRequestedItems,
                PrioritizedRepositories = prioritizedRepositories,
                Pagination = pagination,
                Cursor = pagination.Cursor
            };

            return await FetchPaginatedRepositories(paginationProps, validatedScannedRepositories, repositories, search);
        }
        catch (Exception ex)
        {
            // Any exception raised inside the try, including a cancellation exception from the
            // awaited calls, is logged and returned as an Error with a generic message.
            _logger.LogError(ex, "An error occurred while enumerating JFrog repositories: {Message}", ex.Message);
            return new EnumerateStorageContentRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = "Failed to retrieve repositories. Please check your connection and try again."
            };
        }
    }

    /// <summary>
    /// Works entirely on the in-memory filtered list and wraps its result with Task.FromResult. The
    /// cursor is an index into allRepositories.
    /// </summary>
    private Task<EnumerateStorageContentRpcResponse> FetchPaginatedRepositories(PaginationProps paginationProps, List<JFrogArtifactoryRepository> validatedScannedRepositories, List<JFrogArtifactoryRepository> allRepositories, string? search = default)
    {
        var numberOfRequestedItems = paginationProps.NumberOfRequestedItems;
        var pagination = paginationProps.Pagination;
        // A missing or non-numeric cursor leaves currentMark at 0, so the walk starts at the first
        // repository.
        int.TryParse(pagination?.Cursor, out var currentMark);
        var prioritizedRepositories = paginationProps.PrioritizedRepositories;
        var isLastPage = false;

        // Starting from the scanned repositories keeps them at the head of the page.
        var allValidRepositories = new List<JFrogArtifactoryRepository>(validatedScannedRepositories);

        // GetValidatedRepositories may return fewer items than the batch, so the loop repeats
        // until the page is full or the list is exhausted. For example, with 10 needed and 25
        // repositories, a batch over indices 0–9 that yields 7 leaves 3 needed with the cursor at
        // 10. The next batch over 10–12 yields 3, which ends the loop with the cursor at 13 and
        // isLastPage false.
        while (numberOfRequestedItems > 0 && !isLastPage)
        {
            var batchedRepositories = allRepositories.Skip(currentMark).Take(numberOfRequestedItems).Select(repository => new RepositoriesToValidate<JFrogArtifactoryRepository>
            {
                Repository = repository,
                Id = MetadataHelper.GetRepoNativeId(repository.Id),
            }).ToList();

            var validatedRepositories = RepositoryHelper.GetValidatedRepositories(prioritizedRepositories, batchedRepositories);
            allValidRepositories.AddRange(validatedRepositories.Repositories);
            prioritizedRepositories = validatedRepositories.PrioritizedRepositories;
            numberOfRequestedItems -= (ushort)validatedRepositories.Repositories.Count;
            // The cursor advances by the batch size, not by the number of valid items, so items
            // dropped by validation are not revisited on the next page.
            currentMark += batchedRepositories.Count;
            // An empty list, or a cursor at or past the end, makes the batch empty and sets this
            // to true, so the loop always ends.
            isLastPage = currentMark >= allRepositories.Count;
        }

        // When a search matched nothing, the response omits Pagination and PrioritizedRepositories
        // entirely.
        if (search != null && allValidRepositories.Count == 0)
        {
            var nonMatchedSearchContentResult = new EnumerateStorageContentRpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                ResponseMessage = "No repositories match your search criteria. Please try different search terms."
            };

            nonMatchedSearchContentResult.Content = JsonObject.Create(JsonSerializer.SerializeToElement(new EnumerateArtifactoryRepositoriesResponse
            {
                Result = RpcResponse.ResultType.Success,
                Repositories = allValidRepositories,
            }));
            return Task.FromResult( nonMatchedSearchContentResult );
        }

        // The hash of the remaining prioritized list goes into the next pagination together with
        // the cursor as a decimal string, such as "13".
        var objectHash = ObjectHashHelper.ComputeObjectHash(prioritizedRepositories);
        var nextPagination = PaginationHelper.CreateNextPagination(pagination, objectHash, currentMark.ToString(), isLastPage);

        var paginatedContentResult = new EnumerateStorageContentRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
        };

        paginatedContentResult.Content = JsonObject.Create(JsonSerializer.SerializeToElement(new EnumerateArtifactoryRepositoriesResponse
        {
            Result = RpcResponse.ResultType.Success,
            Repositories = allValidRepositories,
            Pagination = nextPagination,
            PrioritizedRepositories = prioritizedRepositories
        }));

        return Task.FromResult(paginatedContentResult);
    }

}
