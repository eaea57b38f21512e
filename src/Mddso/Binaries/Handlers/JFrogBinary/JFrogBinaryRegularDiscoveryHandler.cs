/*
 * Runs a discovery scan over a JFrog repository and reports what it found. Handle checks that the
 * storage message carries access-token credentials and settles the repository's package type. It
 * then takes either the single package named in the package path or every package listed in the
 * repository. For each package and each of its versions it fetches the artifacts and passes them
 * to the injected discovery helper, gathering the events it returns into one result. The handler
 * keeps no state between calls beyond the injected helper and logger.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using Jalridex.Mddso.Binaries.Exceptions;
using Jalridex.Mddso.Binaries.Handlers.Interfaces;
using Jalridex.Mddso.Binaries.Handlers.JFrogBinary.Interfaces;
using Jalridex.Mddso.Binaries.Helpers.JFrogBinary;
using Jalridex.Mddso.Binaries.Models;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;

namespace Jalridex.Mddso.Binaries.Handlers.JFrogBinary;

/// <summary>
/// Handles the discovery process for JFrog binaries.
/// </summary>
public sealed class JFrogBinaryRegularDiscoveryHandler : IDiscoveryHandler
{
    /// <summary>
    /// Turns fetched artifacts into discovery events; Handle calls it once per package version.
    /// </summary>
    private IJFrogDiscoveryHelper _jFrogDiscoveryHelper;
    private ILogger<JFrogBinaryRegularDiscoveryHandler> _logger;

    public JFrogBinaryRegularDiscoveryHandler(IJFrogDiscoveryHelper jFrogDiscoveryHelper, ILogger<JFrogBinaryRegularDiscoveryHandler> logger)
    {
        this._jFrogDiscoveryHelper = jFrogDiscoveryHelper;
        this._logger = logger;
    }

    /// <summary>
    /// Fails fast on cancellation, a wrong storage message, or wrong credentials. All remote calls
    /// go through the passed operator, so the handler itself holds no connection.
    /// </summary>
    public async Task<DiscoveryRequestFinishedInformation> Handle(IJFrogOperator jFrogOperator, DiscoveryData discoveryData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        this._logger.LogInformation("Starting JFrog binary regular discovery for scan {ScanId}", discoveryData.ScanMessage.Id);

        // A null storage message also fails this pattern and raises the ArgumentException.
        if (discoveryData.StorageMessage is not DiscoveryStorageMessage<JFrogCredentialsMessage> jFrogStorageMessage)
        {
            throw new ArgumentException("Invalid discovery storage message type. Expected JFrogCredentialsMessage.");
        }

        // we need the credentials
        var jFrogCredentialsMessage = jFrogStorageMessage.Credentials;
        // Only the access-token credential subtype is accepted, since every later operator call
        // takes that type.
        if (jFrogCredentialsMessage is not JFrogAccessTokenTypeCredentialsMessage jfrogCredentials)
        {
            throw new ArgumentException("Invalid credentials type. Expected JFrogAccessTokenTypeCredentialsMessage.");
        }

        // A direct cast, so any other StorageSpecificDiscoveryData type throws
        // InvalidCastException here rather than an ArgumentException.
        var jFrogDiscoveryData = (JFrogDiscoveryData)discoveryData.StorageSpecificDiscoveryData;

        // An explicit PackageType wins; otherwise the operator looks it up by repository id; if
        // both give null the scan stops with a DiscoveryException.
        string packageType = jFrogDiscoveryData.PackageType ?? await jFrogOperator.GetRepositoryPackageType(jfrogCredentials, jFrogDiscoveryData.RepositoryId, cancellationToken) ?? throw new DiscoveryException($"Could not resolve packageType for JFrog repository {jFrogDiscoveryData.RepositoryName} (scan {discoveryData.ScanMessage.Id}).");

        this._logger.LogDebug("Discovery for repository {RepositoryName}, package type {PackageType}, package path {PackagePath}",
            jFrogDiscoveryData.RepositoryName, packageType, jFrogDiscoveryData.PackagePath);

        // Determine packages to process
        IEnumerable<string> packages;
        // A given package path limits the scan to one package, so the repository listing call is
        // skipped.
        if (jFrogDiscoveryData.PackagePath != null)
        {
            // Only the last path segment is kept, for example "libs/foo" gives "foo".
            var packageName = ExtractPackageName(jFrogDiscoveryData.PackagePath);
            packages = new List<string> { packageName };
        }
        else
        {
            // Returns a projection of the listed packages; the foreach below and the Any check at
            // the end each enumerate it.
            packages = await GetAllPackagesInRepository(jFrogOperator, jFrogDiscoveryData, packageType, jfrogCredentials, cancellationToken);
        }

        // The raw type string is lower-cased before the lookup; an unknown type yields the default
        // value of the map's value type rather than an error.
        var packageTypeEnum = PackageConstants.RepositoryPackageTypes.GetValueOrDefault(packageType.ToLower());

        this._logger.LogDebug("Resolved package type {PackageType} for repository type {RepositoryPackageType}",
            packageTypeEnum, packageType);

        // Events from every package and version are gathered here in processing order and returned
        // together.
        var collectedDiscoveryEvents = new List<ObjectDiscoveryFinishedEvent>();

        //analyze each package of the repository
        foreach (var package in packages)
        {
            this._logger.LogDebug("Processing package {PackageName} in repository {RepositoryName}",
                package, jFrogDiscoveryData.RepositoryName);

            // we also need the versions
            var packageVersions = await jFrogOperator.ListPackageVersions(jFrogDiscoveryData.RepositoryName, package, jfrogCredentials, packageType, cancellationToken) ?? throw new JFrogOperatorException("Unable to find any versions for this repository");

            // A null version list has already thrown above, so Count is safe to read here.
            this._logger.LogInformation("Found {VersionCount} versions for package {PackageName}",
                packageVersions.Count, package);

            // process each version
            foreach (var packageVersion in packageVersions)
            {
                this._logger.LogDebug("Fetching artifacts for package {PackageName}, version {VersionName}",
                    package, packageVersion.VersionName);

                // we also need the artifacts
                var artifacts = await jFrogOperator.GetArtifactsForPackage(jFrogDiscoveryData.RepositoryName, packageVersion, jfrogCredentials, packageTypeEnum, cancellationToken);

                this._logger.LogDebug("Running contents regular discovery for package {PackageName}, version {VersionName}",
                    package, packageVersion.VersionName);

                // The helper also receives the scan id, credentials and version name so each event
                // can be tied back to its source.
                collectedDiscoveryEvents.AddRange(_jFrogDiscoveryHelper.ContentsRegularDiscovery(package, artifacts, discoveryData.ScanMessage.Id, jfrogCredentials, packageTypeEnum, packageVersion.VersionName, cancellationToken));
            }
        }

        // The result is Success whenever at least one package name was processed, even if no
        // events came back; with a package path set this is always the case. An empty repository
        // gives NotFound.
        var result = packages?.Any() == true
            ? new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.Success)
            {
                DiscoveredObjects = collectedDiscoveryEvents
            }
            : new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.NotFound);

        this._logger.LogInformation("JFrog binary regular discovery finished for scan {ScanId} with state {DiscoveryState}",
            discoveryData.ScanMessage.Id, result.DiscoveryRequestFinishedState);

        return result;
    }

    /// <summary>
    /// Retrieves all package names in a repository.
    /// </summary>
    /// <param name="jFrogOperator">The JFrog operator.</param>
    /// <param name="jFrogDiscoveryData">The discovery data containing repository information.</param>
    /// <param name="packageType">The package type.</param>
    /// <param name="jfrogCredentials">The access token credentials.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A collection of package names.</returns>
    private static async Task<IEnumerable<string>> GetAllPackagesInRepository(
        IJFrogOperator jFrogOperator,
        JFrogDiscoveryData jFrogDiscoveryData,
        string packageType,
        JFrogAccessTokenTypeCredentialsMessage jfrogCredentials,
        CancellationToken cancellationToken)
    {
        var packages = await jFrogOperator.GetPackagesForRepository(
            jFrogDiscoveryData.RepositoryName, packageType, jfrogCredentials, cancellationToken);

        // Only names are kept; the rest of each package record is dropped.
        return packages.Select(package => package.Name);
    }

    /// <summary>
    /// Extracts the package name from a full package path by taking the last segment after the final '/' character.
    /// </summary>
    /// <param name="packagePath">The full package path.</param>
    /// <returns>The extracted package name.</returns>
    private static string ExtractPackageName(string packagePath)
    {
        // Handle only calls this with a non-null path, but an empty string would still reach here
        // and throw.
        if (string.IsNullOrEmpty(packagePath))
            throw new ArgumentException("Package path cannot be null or empty.", nameof(packagePath));

        var lastSlashIndex = packagePath.LastIndexOf('/');
        // Worked cases: "a/b/foo" has its last slash at index 3 and gives "foo"; "foo" has none
        // and is returned whole; "a/" gives an empty name.
        return lastSlashIndex >= 0 ? packagePath[(lastSlashIndex + 1)..] : packagePath;
    }
}
