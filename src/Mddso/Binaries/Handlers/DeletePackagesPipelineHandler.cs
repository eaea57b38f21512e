/*
 * Runs package-delete remediation for one scan. Handle checks the scan's extension properties,
 * loads the workflow, requires an enabled package-delete setting, gathers the scanned files and
 * resolves storage credentials, in that order, because each step needs an earlier result: the
 * workflow id, the protocol type and the repository name all come from the extension properties.
 * Any of these checks that finds nothing logs and returns, so the call completes without deleting
 * anything. ProcessPackageRemediation then keeps only the files the evaluation helper selects and
 * sends one delete request per file, one at a time, logging each outcome and carrying on after
 * failed deletes.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Constants;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Jalridex.Mddso.Binaries.Constants;
using Jalridex.Mddso.Binaries.Exceptions;
using Jalridex.Mddso.Binaries.Handlers.Interfaces;
using Jalridex.Mddso.Binaries.Helpers;
using Jalridex.Mddso.Binaries.Models.Remediation;
using jalridex.mdss.eventbus.common;
using System.Net.Http;

namespace Jalridex.Mddso.Binaries.Handlers
{
    internal class DeletePackagesPipelineHandler : IDeletePackagesPipelineHandler
    {
        private readonly ILogger<DeletePackagesPipelineHandler> _logger;
        private readonly IWorkflowRepository _workflowRepository;
        private readonly IRemediationHelper<DeletePackagesPipelineHandler> _remediationHelper;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IStorageClient _storageClient;
        private readonly ICredentialsDeserializer _credentialsDeserializer;
        private readonly IDeletePackageHandler _deletePackageHandler;

        /// <summary>
        /// Read once when the type is initialized, so every handler instance in the process uses
        /// the same client choice for its whole lifetime.
        /// </summary>
        private static readonly bool IsSslCertificateValidationIgnored = CommonEnvironmentVariables.IsSslCertificateValidationIgnored;

        public DeletePackagesPipelineHandler(
            ILogger<DeletePackagesPipelineHandler> logger,
            IWorkflowRepository workflowRepository,
            IRemediationHelper<DeletePackagesPipelineHandler> remediationHelper,
            IHttpClientFactory httpClientFactory,
            IStorageClient storageClient,
            ICredentialsDeserializer credentialsDeserializer,
            IDeletePackageHandler deletePackageHandler)
        {
            _logger = logger;
            _workflowRepository = workflowRepository;
            _remediationHelper = remediationHelper;
            _httpClientFactory = httpClientFactory;
            _storageClient = storageClient;
            _credentialsDeserializer = credentialsDeserializer;
            _deletePackageHandler = deletePackageHandler;
        }

        public async Task Handle(DeletePackagesPipelineCommandRequest request, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked here on entry; after that the token is only passed on to the
            // awaited repository, storage and delete calls.
            cancellationToken.ThrowIfCancellationRequested();
            _logger.LogInformation("Starting delete packages pipeline for scan {ScanId}", request.Scan.Id);

            // A null result has already been logged inside the helper, so each early return here
            // just ends the pipeline without throwing to the caller.
            var scanExtProps = ValidateScanExtProps(request);
            if (scanExtProps is null) return;

            var workflow = await ResolveWorkflow(scanExtProps, request.Scan.Id, cancellationToken);
            if (workflow is null) return;

            // ProtocolType is still a string here; this only rejects null. An unparsable value
            // passes this check and is stopped in ResolveCredentials.
            var protocolType = scanExtProps.ProtocolType;
            if (protocolType is null)
            {
                _logger.LogError("Protocol type is null for scan with id: {ScanId}. Unable to determine the correct remediation to apply!", request.Scan.Id);
                return;
            }

            var packageDeleteRemediation = GetPackageDeleteRemediation(workflow);
            if (packageDeleteRemediation is null) return;
            _logger.LogDebug("Package delete remediation found and enabled for workflow {WorkflowId}", workflow.Id);

            // A non-null but empty list is not treated as missing: the pipeline continues, logs
            // zero packages and deletes nothing.
            var packages = await ResolvePackages(request, cancellationToken);
            if (packages is null) return;

            // Credentials are resolved after the workflow and file checks, so storage is only
            // queried when there is work that could use them.
            var credentialsMessage = await ResolveCredentials(request.Scan.StorageId, protocolType, cancellationToken);
            if (credentialsMessage is null) return;

            _logger.LogInformation("Starting package delete remediation processing for scan {ScanId} with {PackageCount} packages", request.Scan.Id, packages.Count);
            await ProcessPackageRemediation(credentialsMessage, packages, scanExtProps, packageDeleteRemediation, cancellationToken);
            _logger.LogInformation("Completed delete packages pipeline for scan {ScanId}", request.Scan.Id);
        }

        private async Task ProcessPackageRemediation(
            CredentialsMessage credentials,
            List<FileWithScanResult> packages,
            AdditionalProperties scanExtProps,
            PackageDeleteRemediation packageDeleteRemediation,
            CancellationToken cancellationToken)
        {
            // Choose appropriate HTTP client based on SSL settings
            var restClient = IsSslCertificateValidationIgnored
                ? _httpClientFactory.CreateClient("InsecureClient")
                : _httpClientFactory.CreateClient("SecureClient");

            // Reaching this point means ResolveCredentials already parsed the same string. Here an
            // unparsable value throws BinaryRemediationException instead of returning quietly.
            if (!Enum.TryParse<ProtocolType>(scanExtProps.ProtocolType, out var protocolType))
            {
                throw new BinaryRemediationException($"Invalid protocol type '{scanExtProps.ProtocolType}', unable to process package delete remediation!");
            }

            // The filter is lazy, so the helper is called for each package as the loop reaches it,
            // with the hard-delete setting's name passed as a string.
            foreach (var package in packages
                         .Where(package => RemediationEvaluationHelper.ShouldApplyRemediation(_logger, package, packageDeleteRemediation, nameof(PackageDeleteRemediation.HardDeleteRemediation))))
            {
                _logger.LogInformation("Processing delete package remediation for package located at: {RepositoryName}{PackagePath}", scanExtProps.RepositoryName, package.Path);

                // Deletes are awaited one by one on the shared client. The throw for a null
                // repository name is evaluated per request, so it would abort the loop at the
                // first selected package; with no selected packages it never runs.
                var result = await _deletePackageHandler.Handle(new DeletePackageCommandRequest
                {
                    Credentials = credentials,
                    Path = package.Path,
                    RepositoryKey = scanExtProps.RepositoryName ?? throw new BinaryRemediationException("Repository name is null, but it's needed for RepositoryKey !"),
                    RepositoryType = scanExtProps.RepositoryType,
                    ProtocolType = protocolType
                }, restClient, cancellationToken);

                // Any result other than Success counts as a failure; it is logged with "Unknown
                // error" when no message came back, and the loop moves on to the next package.
                if (result.Result == RpcResponse.ResultType.Success)
                {
                    _logger.LogInformation("Successfully deleted package at path: {PackagePath} in repository: {RepositoryName}",
                        package.Path, scanExtProps.RepositoryName);
                }
                else
                {
                    _logger.LogError("Failed to delete package at path: {PackagePath} in repository: {RepositoryName}. Error: {ErrorMessage}",
                        package.Path, scanExtProps.RepositoryName, result.ResponseMessage ?? "Unknown error");
                }
            }
        }

        /// <summary>
        /// Returns the workflow's own setting, so all of it, hard-delete settings included, reaches
        /// the evaluation helper.
        /// </summary>
        private PackageDeleteRemediation? GetPackageDeleteRemediation(Workflow workflow)
        {
            // Returns the setting only when IsEnabled is true; a disabled setting makes Handle
            // stop before any files or credentials are fetched.
            var remediation = workflow.FileRemediations.Binary.Blocked.PackageDelete;
            if (remediation.IsEnabled)
            {
                return remediation;
            }
            _logger.LogError("Package Deletion remediation couldn't be found or is disabled in the workflow with Id: {WorkflowId}!", workflow.Id);
            return null;
        }

        private AdditionalProperties? ValidateScanExtProps(DeletePackagesPipelineCommandRequest request)
        {
            var scanExtProps = request.Scan.ScanExtProps;
            if (scanExtProps is null)
            {
                _logger.LogError("Scan ID {ScanId} has nullable extensions table properties", request.Scan.Id);
                return null;
            }
            _logger.LogDebug("Scan {ScanId} - RepositoryName: {RepositoryName}, WorkflowId: {WorkflowId}, ProtocolType: {ProtocolType}",
                request.Scan.Id, scanExtProps.RepositoryName, scanExtProps.WorkflowId, scanExtProps.ProtocolType);
            // Both values are required later: WorkflowId loads the workflow and RepositoryName
            // becomes the RepositoryKey of each delete. A null here is logged at Debug level,
            // unlike null extension properties, which are logged as an error.
            if (scanExtProps.RepositoryName is null || scanExtProps.WorkflowId is null)
            {
                _logger.LogDebug("Scan {ScanId} skipped: RepositoryName or WorkflowId is null", request.Scan.Id);
                return null;
            }
            return scanExtProps;
        }

        private async Task<Workflow?> ResolveWorkflow(AdditionalProperties scanExtProps, string scanId, CancellationToken cancellationToken)
        {
            // The null-forgiving operator relies on ValidateScanExtProps having returned these
            // properties only when WorkflowId was not null.
            var workflow = await _workflowRepository.GetById(scanExtProps.WorkflowId!, cancellationToken);
            if (workflow is null)
            {
                _logger.LogError("Workflow for scan {ScanId} is null!", scanId);
                return null;
            }
            _logger.LogDebug("Resolved workflow {WorkflowId} for scan {ScanId}", workflow.Id, scanId);
            return workflow;
        }

        private async Task<List<FileWithScanResult>?> ResolvePackages(DeletePackagesPipelineCommandRequest request, CancellationToken cancellationToken)
        {
            // Files supplied on the request take priority; the helper's fetch runs only when
            // request.Files is null.
            var packages = request.Files ?? await _remediationHelper.FetchAllFilesWithScanResult(request.Scan.Id, cancellationToken);
            if (packages is null)
            {
                _logger.LogDebug("No packages found for scan {ScanId}, skipping remediation", request.Scan.Id);
                return null;
            }
            _logger.LogInformation("Found {PackageCount} packages to evaluate for delete remediation in scan {ScanId}", packages.Count, request.Scan.Id);
            return packages;
        }

        private async Task<CredentialsMessage?> ResolveCredentials(string storageId, string? protocolType, CancellationToken cancellationToken)
        {
            // Parsing comes before the storage call, so an unknown protocol string never triggers
            // a credentials lookup. Enum.TryParse returns false for null, which also covers a null
            // protocolType.
            if (!Enum.TryParse<ProtocolType>(protocolType, out var parsedProtocolType))
            {
                _logger.LogError("Unable to parse protocol type '{ProtocolType}'", protocolType);
                return null;
            }

            // A missing credential string throws a plain Exception that leaves Handle, unlike the
            // parse and deserialize failures, which log and return null.
            var serializedCredentials = await _storageClient.GetStorageCredentials(storageId, cancellationToken) ??
                throw new Exception($"Failed to retrieve credentials for storage ID {storageId}");

            if (!_credentialsDeserializer.TryDeserializeCredentials(serializedCredentials, parsedProtocolType, out var credentialsMessage))
            {
                // The null-forgiving operator holds because TryParse succeeded above, which it
                // cannot do on a null string.
                _logger.LogError("{ErrorMessage}", BinariesErrorMessages.UnableToDeserializeError(protocolType!));
                return null;
            }

            return credentialsMessage;
        }
    }
}
