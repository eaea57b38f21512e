using Mddso.Common.Constants;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using MediatR;
using Microsoft.Extensions.Logging;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Binaries.Constants;
using Jalridex.Mddso.Binaries.Handlers.Interfaces;
using Jalridex.Mddso.Binaries.Helpers;
using Jalridex.Mddso.Binaries.Mediator.CopyPackage.CopyBetweenServices;
using Jalridex.Mddso.Binaries.Mediator.CopyPackage.CopyInService;
using Jalridex.Mddso.Binaries.Models.Remediation;

namespace Jalridex.Mddso.Binaries.Handlers;

/// <summary>
///     Handles binary file copy remediations as part of the scan pipeline.
/// </summary>
internal sealed class CopyFilesPipelineHandler(
    IWorkflowRepository workflowRepository,
    IRemediationHelper<CopyFilesPipelineHandler> remediationHelper,
    ICredentialsDeserializer credentialsDeserializer,
    IStorageClient storageClient,
    IMediator mediator,
    ILogger<CopyFilesPipelineHandler> logger
) : ICopyFilesPipelineHandler
{
    private readonly ILogger<CopyFilesPipelineHandler> _logger = logger;
    private readonly ICredentialsDeserializer _credentialsDeserializer = credentialsDeserializer;
    private readonly IWorkflowRepository _workflowRepository = workflowRepository;
    private readonly IMediator _mediator = mediator;
    private readonly IRemediationHelper<CopyFilesPipelineHandler> _remediationHelper = remediationHelper;
    private readonly IStorageClient _storageClient = storageClient;

    /// <summary>
    ///     Handles a copy files pipeline request.
    /// </summary>
    /// <param name="request">The request containing the scan and workflow info.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public async Task Handle(CopyFilesPipelineCommandRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanExtProps = request.Scan.ScanExtProps;

        if (scanExtProps is null)
        {
            _logger.LogError("Scan ID {ScanId} has null Scan Extension Table properties!", request.Scan.Id);
            return;
        }

        // Every early return in this method only logs and returns, so a missing workflow, config,
        // file list, protocol or credential ends the run with nothing copied and no exception for
        // the caller.
        var workflow = await _workflowRepository.GetById(request.Scan.WorkflowId, cancellationToken);

        if (workflow is null)
        {
            _logger.LogError("Workflow for scan {Scan} is null!", request.Scan.Id);
            return;
        }

        var copyRemediation = GetCopyRemediation(workflow);

        if (copyRemediation is null)
        {
            _logger.LogError("Failed to get copy remediation config !");
            return;
        }

        // Files supplied on the request take priority; the scan's full result set is fetched only
        // when the request carries none. An empty list passes this check and simply leads to no
        // copies.
        var files = request.Files
                    ?? await _remediationHelper.FetchAllFilesWithScanResult(request.Scan.Id, cancellationToken);

        if (files is null)
        {
            _logger.LogError("No files found for scan Id: {ScanId}", request.Scan.Id);
            return;
        }

        var protocolType = scanExtProps.ProtocolType;
        if (protocolType is null)
        {
            _logger.LogError("Protocol type is null for scan with id: {ScanId}. Unable to determine the correct remediation to apply!", request.Scan.Id);
            return;
        }

        // The scan's StorageId is used both as the source credential key and as the service id
        // that connections must match as their source.
        var credentials = await ResolveCredentials(request.Scan.StorageId, protocolType, cancellationToken);
        if (credentials is null)
        {
            _logger.LogError("Failed to deserialize credentials for storage {StorageId} with protocol type {ProtocolType}",
                request.Scan.StorageId, protocolType);
            return;
        }

        await ProcessFileRemediation(credentials, files, scanExtProps,
            request.Scan.StorageId, protocolType, copyRemediation, cancellationToken);
    }

    private async Task<CredentialsMessage?> ResolveCredentials(string storageId, string protocolType, CancellationToken cancellationToken)
    {
        // The protocol string must parse as a ProtocolType member name, otherwise credentials
        // cannot be deserialized and the caller gets null.
        if (!Enum.TryParse<ProtocolType>(protocolType, out var parsedProtocolType))
        {
            _logger.LogError("Unable to parse protocol type '{ProtocolType}'", protocolType);
            return null;
        }

        // A missing credential record gives null like the parse and deserialize failures, so a
        // destination without one fails only its own connection.
        var serializedCredentials = await _storageClient.GetStorageCredentials(storageId, cancellationToken);
        if (serializedCredentials is null)
        {
            _logger.LogError("Failed to retrieve credentials for storage ID {StorageId}", storageId);
            return null;
        }

        if (!_credentialsDeserializer.TryDeserializeCredentials(serializedCredentials, parsedProtocolType, out var credentials))
        {
            _logger.LogError("{ErrorMessage}", BinariesErrorMessages.UnableToDeserializeError(protocolType));
            return null;
        }

        return credentials;
    }

    private BinaryCopyRemediations? GetCopyRemediation(Workflow workflow)
    {
        var binary = workflow.FileRemediations.Binary;

        // A lane counts only when its Copy setting is enabled; a disabled lane becomes null so
        // that ProcessFileRemediation skips it.
        var allowedCopy = binary.Allowed.Copy.IsEnabled ? binary.Allowed.Copy : null;
        var blockedCopy = binary.Blocked.Copy.IsEnabled ? binary.Blocked.Copy : null;

        // At least one lane must be enabled, otherwise the whole request is dropped.
        if (allowedCopy is null && blockedCopy is null)
        {
            _logger.LogError("No enabled copy remediation lane found in workflow with id: {WorkflowId}", workflow.Id);
            return null;
        }

        return new BinaryCopyRemediations(allowedCopy, blockedCopy);
    }

    /// <summary>
    ///     Processes file remediation for each file in the scan result.
    /// </summary>
    private async Task ProcessFileRemediation(CredentialsMessage credentials,
            List<FileWithScanResult> files, AdditionalProperties additionalProperties,
            string serviceId, string protocolType, BinaryCopyRemediations copyRemediations,
            CancellationToken cancellationToken)
    {
        _logger.LogInformation("Processing file remediation for service ID {ServiceId}", serviceId);

        // The blocked lane runs before the allowed lane. Each lane has its own filter, so a file
        // is copied by whichever lane matches it.
        var blockedCopy = copyRemediations.Blocked;
        if (blockedCopy is not null)
        {
            // Blocked files are chosen by the blocked lane's own rule settings, but allowed files
            // use the fixed Strict definition instead.
            foreach (var file in files.Where(file => RemediationEvaluationHelper.ShouldApplyRemediation(_logger, file, blockedCopy, "CopyRemediation (Blocked)")))
            {
                await ProcessFile(file, credentials, additionalProperties, serviceId, protocolType, blockedCopy, cancellationToken);
            }
        }

        var allowedCopy = copyRemediations.Allowed;
        if (allowedCopy is not null)
        {
            foreach (var file in files.Where(IsAllowedFile))
            {
                await ProcessFile(file, credentials, additionalProperties, serviceId, protocolType, allowedCopy, cancellationToken);
            }
        }
    }

    /// <summary>
    ///     Evaluates if a file qualifies for the allowed lane. A file is not blocked according to same blocking criteria as the Blocked lane definition.
    /// </summary>
    /// <param name="file">File with scan results.</param>
    private static bool IsAllowedFile(FileWithScanResult file)
    {
        // Any missing result, process info or verdict in the chain is passed on as null, and
        // ShouldBlock decides what null means.
        var blockedReason = file.CoreResult?.ProcessInfo?.BlockedReason;
        var vulnerabilityCounts = file.CoreResult?.SbomInfo?.FinalVerdict?.VulnerabilityCounts;

        // Allowed means not blocked under the Strict definition, regardless of what the blocked
        // lane is configured to treat as blocked.
        return !RemediationExtensions.ShouldBlock(BlockedFileDefinition.Strict, blockedReason, vulnerabilityCounts);
    }

    /// <summary>
    ///     Resolves the destination(s) eligible for a given file's remote copy operation and
    ///     initiates the actual remediation.
    /// </summary>
    /// <param name="file">The file with scan results to process.</param>
    /// <param name="credentials">Credentials of the source storage.</param>
    /// <param name="scanExtProps">Additional scan information (e.g., workflow, repository, protocol).</param>
    /// <param name="serviceId">ID of Container</param>
    /// <param name="protocolType">The protocol used (s3, azureblob, etc.).</param>
    /// <param name="copyRemediation">Service Connections Object</param>
    /// <param name="cancellationToken">Used to cancel the operation if needed.</param>
    /// <remarks>
    ///     Handles file copy remediation for both in-service and cross-service copies.
    /// </remarks>
    private async Task ProcessFile(FileWithScanResult file, CredentialsMessage credentials, AdditionalProperties scanExtProps, string serviceId, string protocolType, CopyRemediation copyRemediation, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Processing file: {File}", file.Path);

        // Only connections whose source matches this scan's service and repository apply. The
        // filter is lazy and is evaluated when the loop starts.
        var serviceConnections = copyRemediation.ServiceConnections
                                .Where(serviceConnection => ValidateServiceConnection(serviceConnection, scanExtProps, serviceId));

        foreach (var serviceConnection in serviceConnections)
        {
            _logger.LogInformation("Processing copy file remediation from: {SourceService}:{Repo1} to: {DestinationService}{Repo2}",
                serviceConnection.SourceServiceId,
                serviceConnection.SourceRepositoryId,
                serviceConnection.DestinationServiceId,
                serviceConnection.DestinationRepositoryId
            );

            var response = await ApplyCopyRemediation(file, credentials, scanExtProps,
                serviceConnection, protocolType, cancellationToken);

            // A failed copy is logged and the loop continues to the next connection, so one bad
            // destination does not stop the others.
            if (response.Result == RpcResponse.ResultType.Success)
            {
                _logger.LogInformation("Successfully copied file {FilePath} from {SourceService}:{SourceRepo} to {DestinationService}:{DestinationRepo}",
                    file.Path, serviceConnection.SourceServiceId, serviceConnection.SourceRepositoryId,
                    serviceConnection.DestinationServiceId, serviceConnection.DestinationRepositoryId);
            }
            else
            {
                _logger.LogError("Failed to copy file {FilePath} from {SourceService}:{SourceRepo} to {DestinationService}:{DestinationRepo}. Error: {ErrorMessage}",
                    file.Path, serviceConnection.SourceServiceId, serviceConnection.SourceRepositoryId,
                    serviceConnection.DestinationServiceId, serviceConnection.DestinationRepositoryId,
                    response.ResponseMessage);
            }
        }
    }

    /// <summary>
    ///     Apply the copy remediation for the given file and service connection by sending the
    ///     matching copy command (in-service or between services)
    ///     and wait for it to finish processing.
    /// </summary>
    /// <param name="file">File with scan results</param>
    /// <param name="credentials">Credentials of the source storage.</param>
    /// <param name="scanExtProps">The scan information</param>
    /// <param name="serviceConnection">Service Connections Object</param>
    /// <param name="protocolType">ProtocolType : s3, azureblob, etc</param>
    /// <param name="cancellationToken">Used to cancel the operation if needed.</param>
    private async Task<RpcResponse> ApplyCopyRemediation(FileWithScanResult file, CredentialsMessage credentials,
            AdditionalProperties scanExtProps, ServiceConnection serviceConnection, string protocolType,
            CancellationToken cancellationToken)
    {
        // The workflow is fetched again for every file and connection pair and handed to the copy
        // command, and it may be null.
        var workflow = await _workflowRepository.GetById(scanExtProps.WorkflowId, cancellationToken);

        // When the source and destination service ids are the same, the source credentials are
        // reused and the in-service command is sent. Otherwise the destination's own credentials
        // are needed.
        if (serviceConnection.DestinationServiceId == serviceConnection.SourceServiceId)
        {
            var command = new CopyFileInServiceCommandRequest
            {
                Credentials = credentials,
                RepositoryType = scanExtProps.RepositoryType ?? string.Empty,
                SourceRepository = serviceConnection.SourceRepositoryId,
                DestinationRepository = serviceConnection.DestinationRepositoryId,
                Path = file.Path,
                ProtocolType = protocolType,
                Workflow = workflow
            };

            return await _mediator.Send(command, cancellationToken);
        }

        // The destination's credentials are looked up with the source protocol type, so the
        // destination is assumed to use the same protocol.
        var destinationCredentials = await ResolveCredentials(serviceConnection.DestinationServiceId, protocolType, cancellationToken);
        if (destinationCredentials is null)
        {
            _logger.LogError("Failed to get credentials for destination service ID {DestinationServiceId}",
                serviceConnection.DestinationServiceId);

            // Failure to resolve destination credentials becomes a Failure response rather than an
            // exception, so ProcessFile logs it and moves on.
            return new RpcResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage = $"Failed to retrieve credentials for destination service Id {serviceConnection.DestinationServiceId}"
            };
        }

        var copyBetweenCommand = new CopyFileBetweenServicesCommandRequest
        {
            SourceCredentials = credentials,
            DestinationCredentials = destinationCredentials,
            SourceRepositoryType = scanExtProps?.RepositoryType ?? "",
            SourceRepository = serviceConnection.SourceRepositoryId,
            DestinationRepository = serviceConnection.DestinationRepositoryId,
            Path = file.Path,
            SourceServiceId = serviceConnection.SourceServiceId,
            DestinationServiceId = serviceConnection.DestinationServiceId,
            ProtocolType = protocolType,
            Workflow = workflow
        };

        return await _mediator.Send(copyBetweenCommand, cancellationToken);
    }

    /// <summary>
    ///     Validates a given service connection is valid for remediation, based
    ///     on the scan extra info (repo name and service id).
    /// </summary>
    /// <param name="serviceConnection">Service Connections Object, from the current scan workflow.</param>
    /// <param name="scanExtProps">Additional scan information for the current scan (e.g. repo name, container id).</param>
    /// <param name="serviceId">ID of Container.</param>
    private static bool ValidateServiceConnection(ServiceConnection serviceConnection, AdditionalProperties scanExtProps, string serviceId)
    {
        // The source service must match exactly; a connection for another service is never used,
        // even when the repository names agree.
        if (serviceConnection.SourceServiceId != serviceId)
        {
            return false;
        }

        // Converts repository Id (repository_name@domain) to repository native id (repository_name)
        var repoNativeId = MetadataHelper.GetRepoNativeId(serviceConnection.SourceRepositoryId);
        // Only the part of the repository id before the domain is compared, for example
        // "libs@host" becomes "libs" and is compared with RepositoryName. A null RepositoryName
        // matches nothing unless the native id is also null.
        return repoNativeId == scanExtProps?.RepositoryName;
    }

    private sealed record BinaryCopyRemediations(CopyRemediation? Allowed, CopyRemediation? Blocked);
}
