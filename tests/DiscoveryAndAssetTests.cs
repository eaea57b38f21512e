/*
 * Tests JFrog discovery through the registered discovery handler and operator, the discovery
 * helper's building of storage messages for each protocol, and Nexus asset listing across pages.
 * Each test runs on a fresh harness and, where it needs one, the harness's repository server.
 * Discover carries the JFrog credentials as JSON inside a generic storage, as a stored connection
 * holds them, then passes a fixed scan id, the repository and an optional package path to the
 * handler. The expected paths show that an npm repository gives one object per file, while a maven
 * repository gives one per version folder.
 */
using System.Text.Json;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Jalridex.Mddso.Binaries.Exceptions;
using Jalridex.Mddso.Binaries.Handlers.Interfaces;
using Jalridex.Mddso.Binaries.Handlers.JFrogBinary.Interfaces;
using Jalridex.Mddso.Binaries.Handlers.NexusBinary.Interfaces;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.Models.NexusBinary;

namespace Binaries.Tests;

public class DiscoveryAndAssetTests
{
    /// <summary>Discovery as the host runs it: the storage message from DiscoveryHelper, then the handler with the registered operator.</summary>
    private static async Task<DiscoveryRequestFinishedInformation> Discover(Harness harness, string url, string repository, string? packagePath = null)
    {
        // The credentials reach the helper only as serialized JSON, so this step also tests that
        // the helper reads them back.
        var storageMessage = harness.Get<DiscoveryHelperBase>().GetDiscoveryStorageMessage(new GenericStorage
        {
            Name = "jfrog",
            ProtocolType = ProtocolType.JFrog,
            Credentials = JsonSerializer.Serialize<JFrogCredentialsMessage>(Harness.JFrog(url))
        });
        // The repository id is the name with "@jfrog" appended. When packagePath is given,
        // discovery is narrowed to that package.
        return await harness.Get<IDiscoveryHandler>().Handle(harness.Get<IJFrogOperator>(), new DiscoveryData
        {
            ScanMessage = new ScanMessage { Id = "scan-7" },
            StorageMessage = storageMessage,
            StorageSpecificDiscoveryData = new JFrogDiscoveryData { RepositoryId = repository + "@jfrog", RepositoryName = repository, PackagePath = packagePath }
        });
    }

    // The first version has build metadata, whose "+" must reach the server as it is.
    private static readonly string[] NpmFiles = ["left-pad/1.2.0+build.5/left-pad-1.2.0+build.5.tgz", "left-pad/1.3.0/left-pad-1.3.0.tgz", "is-odd/3.0.1/is-odd-3.0.1.tgz"];

    [Fact]
    public async Task Discovery_OfAFileLayoutRepository_GivesOneObjectPerArtifact()
    {
        await using var harness = new Harness();
        var url = await harness.StartServer(Harness.Repository("npm-local", "npm", NpmFiles));

        var result = await Discover(harness, url, "npm-local");

        Assert.Equal(DiscoveryRequestFinishedState.Success, result.DiscoveryRequestFinishedState);
        // Both sides are sorted before the comparison, so the order in which discovery returns
        // objects is not part of the test.
        Assert.Equal(NpmFiles.Order(), result.DiscoveredObjects.Select(found => found.Path).Order());
        var first = result.DiscoveredObjects.Single(found => found.Path == NpmFiles[0]);
        Assert.Equal("scan-7", first.ScanId);
        // The download URL is the server address followed by artifactory, the repository and the
        // file path, with the build metadata kept as it is.
        Assert.Equal($"{url}artifactory/npm-local/{NpmFiles[0]}", first.DownloadUrl);
        Assert.Equal(NpmFiles[0], Assert.IsType<JFrogSdkObjectStorageMetadata>(first.StorageMetadata).Path);
    }

    [Fact]
    public async Task Discovery_OfAFolderLayoutRepository_GivesOneObjectPerVersion_AndAPackagePathOnlyThatPackage()
    {
        await using var harness = new Harness();
        // Four files fall into three version folders. core-1.0's jar and pom share the one object
        // core/1.0.
        var url = await harness.StartServer(Harness.Repository("libs", "maven",
            "core/1.0/core-1.0.jar", "core/1.0/core-1.0.pom", "core/1.1/core-1.1.jar", "util/2.0/util-2.0.jar"));

        var all = await Discover(harness, url, "libs");
        // The seeded files have no org/acme folders, yet the package path org/acme/core still
        // selects only the two core versions.
        var core = await Discover(harness, url, "libs", "org/acme/core");

        Assert.Equal(["core/1.0", "core/1.1", "util/2.0"], all.DiscoveredObjects.Select(found => found.Path).Order());
        Assert.Equal(["core/1.0", "core/1.1"], core.DiscoveredObjects.Select(found => found.Path).Order());
    }

    [Fact]
    public async Task Discovery_WithoutPackages_IsNotFound_AndUnknownRepositoriesOrPackagesThrow()
    {
        await using var harness = new Harness();
        var url = await harness.StartServer(Harness.Repository("empty", "generic"), Harness.Repository("npm-local", "npm", NpmFiles));

        // A listed repository with nothing to discover ends as NotFound rather than throwing. A
        // repository the server does not list throws DiscoveryException. An absent package in a
        // listed repository throws JFrogOperatorException.
        Assert.Equal(DiscoveryRequestFinishedState.NotFound, (await Discover(harness, url, "empty")).DiscoveryRequestFinishedState);
        await Assert.ThrowsAsync<DiscoveryException>(() => Discover(harness, url, "unlisted"));
        await Assert.ThrowsAsync<JFrogOperatorException>(() => Discover(harness, url, "npm-local", "absent"));
    }

    [Fact]
    public async Task DiscoveryHelper_BuildsNexusMessages_AndRefusesOtherProtocols()
    {
        await using var harness = new Harness();
        var helper = harness.Get<DiscoveryHelperBase>();

        var nexus = helper.GetDiscoveryStorageMessage(new GenericStorage
        {
            Name = "nexus",
            ProtocolType = ProtocolType.Nexus,
            Credentials = JsonSerializer.Serialize<NexusCredentialsMessage>(Harness.Nexus("http://127.0.0.1:1/"))
        });

        var message = Assert.IsType<DiscoveryStorageMessage<NexusCredentialsMessage>>(nexus);
        // The helper keeps the storage name and protocol and reads the user name back from the
        // JSON credentials. admin is the user that the harness credentials carry.
        Assert.Equal(("nexus", ProtocolType.Nexus, "admin"), (message.Name, message.StorageType.ProtocolType, ((NexusBasicAuthCredentialsMessage)message.Credentials).Username));
        // S3 is neither JFrog nor Nexus and throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => helper.GetDiscoveryStorageMessage(new GenericStorage { Name = "s3", ProtocolType = ProtocolType.S3, Credentials = "{}" }));
    }

    [Fact]
    public async Task AssetListing_FollowsEveryPage_AndAFailedStatusThrows()
    {
        await using var harness = new Harness();
        // Five files in four folders. The test server groups files by folder and sends two groups
        // per page: a and b first, then c and d after continuation token 2. The operator must
        // therefore follow the token to collect all five.
        string[] files = ["a/1.txt", "a/2.txt", "b/3.txt", "c/4.txt", "d/5.txt"];
        var url = await harness.StartServer(Harness.Repository("raw-hosted", "raw", files));
        var nexusOperator = harness.Get<INexusOperator>();

        var assets = await nexusOperator.GetAllAssetsForRepository(Harness.Nexus(url), "raw-hosted");

        // Paths arrive in the server's sorted order across both pages, with nothing lost or
        // repeated at the page break.
        Assert.Equal(files, assets.Select(asset => asset.Path));
        Assert.All(assets, asset => Assert.Equal($"{url}repository/raw-hosted/{asset.Path}", asset.DownloadUrl));
        // With the wrong password the server answers 401, and the operator throws
        // BinaryServiceException.
        await Assert.ThrowsAsync<BinaryServiceException>(() => nexusOperator.GetAllAssetsForRepository(Harness.Nexus(url, "wrong"), "raw-hosted"));
    }
}
