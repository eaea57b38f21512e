/*
 * Runs the delete and copy remediation pipelines end to end. Each test starts seeded servers, puts
 * a workflow, the scan's file list and per-storage credentials into the host's in-memory stores,
 * and sends a request through the mediator. It then reads files back over HTTP to see what was
 * deleted or copied. The fixed files decide the lane: the one with a blocked reason is expected to
 * follow the workflow's blocked settings, and the other the allowed ones.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using MediatR;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.Models.NexusBinary;
using Jalridex.Mddso.Binaries.Models.Remediation;

namespace Binaries.Tests;

public class RemediationTests
{
    /// <summary>
    /// Both paths are seeded into "raw-hosted" by ServerA, so they exist before any pipeline runs.
    /// </summary>
    private const string Blocked = "bin/bad.bin", Allowed = "bin/good.bin";

    private static readonly FileWithScanResult[] Files =
    [
        new() { Path = Blocked, CoreResult = new CoreResult { ProcessInfo = new ProcessInfo { BlockedReason = "Infected" } } },
        new() { Path = Allowed, CoreResult = new CoreResult { ProcessInfo = new ProcessInfo() } }
    ];

    /// <summary>
    /// StorageId "nexus-a" is the key under which Storages registers the source credentials. Tests
    /// pass "Ftp" or "JFrog" as the protocol to reach the unparsable and refused cases.
    /// </summary>
    private static Scan NewScan(string protocol = "Nexus") => new()
    {
        Id = "scan-1",
        WorkflowId = "workflow-1",
        StorageId = "nexus-a",
        ScanExtProps = new AdditionalProperties { ProtocolType = protocol, RepositoryName = "raw-hosted", RepositoryType = "raw", WorkflowId = "workflow-1" }
    };

    /// <summary>
    /// Repository ids take the form "name@service". For example, Connection("nexus-a",
    /// "raw-quarantine") gives source "raw-hosted@nexus-a" and destination
    /// "raw-quarantine@nexus-a". The source defaults match NewScan, so changing sourceService
    /// yields a connection the scan should not use.
    /// </summary>
    private static ServiceConnection Connection(string destinationService, string destinationRepository, string destinationType = "raw", string sourceService = "nexus-a", string sourceType = "raw") => new()
    {
        SourceServiceId = sourceService,
        SourceRepositoryId = "raw-hosted@" + sourceService,
        SourceRepositoryPackageType = sourceType,
        DestinationServiceId = destinationService,
        DestinationRepositoryId = $"{destinationRepository}@{destinationService}",
        DestinationRepositoryPackageType = destinationType
    };

    private static Workflow NewWorkflow(bool packageDelete = false, ServiceConnection[]? blockedCopy = null, ServiceConnection[]? allowedCopy = null)
    {
        var workflow = new Workflow { Id = "workflow-1" };
        workflow.FileRemediations.Binary.Blocked.PackageDelete.IsEnabled = packageDelete;
        // A lane's copy is enabled only when connections are passed for it; null leaves it
        // disabled with an empty list.
        workflow.FileRemediations.Binary.Blocked.Copy = new CopyRemediation { IsEnabled = blockedCopy != null, ServiceConnections = [.. blockedCopy ?? []] };
        workflow.FileRemediations.Binary.Allowed.Copy = new CopyRemediation { IsEnabled = allowedCopy != null, ServiceConnections = [.. allowedCopy ?? []] };
        return workflow;
    }

    /// <summary>Fills the host's stores as the host does, then sends the request through the mediator.</summary>
    private static async Task Send(Harness harness, Workflow workflow, Scan scan, Dictionary<string, string> storages, IBaseRequest request, params FileWithScanResult[] moreFiles)
    {
        // Workflows are keyed by id, file lists by scan id (the fixed files plus any extras), and
        // credential JSON by storage id.
        harness.Get<InMemoryWorkflowRepository>()[workflow.Id] = workflow;
        harness.Get<InMemoryScanFiles>()[scan.Id] = [.. Files, .. moreFiles];
        foreach (var (storageId, credentials) in storages) harness.Get<InMemoryStorageClient>()[storageId] = credentials;
        await harness.Get<IMediator>().Send(request);
    }

    private static Dictionary<string, string> Storages(params (string Id, string Url)[] storages)
        => storages.ToDictionary(storage => storage.Id, storage => JsonSerializer.Serialize<NexusCredentialsMessage>(Harness.Nexus(storage.Url)));

    private static async Task<string?> Read(string url, string repository, string path)
    {
        using var client = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Get, $"{url}repository/{repository}/{path}");
        // Uses the same admin and secret pair the servers are seeded with. Any non-success status
        // yields null, so null stands for a missing or unreadable file.
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String("admin:secret"u8.ToArray()));
        using var response = await client.SendAsync(request);
        return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : null;
    }

    private static Task<string> ServerA(Harness harness)
        => harness.StartServer(Harness.Repository("raw-hosted", "raw", Blocked, Allowed), Harness.Repository("raw-quarantine"),
            Harness.Repository("raw-other"), Harness.Repository("maven-releases", "maven2"));

    [Fact]
    public async Task DeletePipeline_DeletesTheBlockedFiles_AndKeepsTheOthers()
    {
        await using var harness = new Harness();
        const string Wheel = "lib/packages/foo/1.0/foo-1.0.whl";
        var url = await harness.StartServer(Harness.Repository("raw-hosted", "raw", Blocked, Allowed, Wheel));
        var scan = NewScan();
        // A path that ends at the package name is searched by that name.
        var package = new FileWithScanResult { Path = "lib/packages/foo", CoreResult = Files[0].CoreResult };

        // The extra entry reuses the blocked result, so it joins the blocked set. Its path is not
        // a stored file, yet the wheel beneath it is expected to be deleted while the allowed file
        // stays.
        await Send(harness, NewWorkflow(packageDelete: true), scan, Storages(("nexus-a", url)), new DeletePackagesPipelineCommandRequest { Scan = scan }, package);

        Assert.Null(await Read(url, "raw-hosted", Blocked));
        Assert.Null(await Read(url, "raw-hosted", Wheel));
        Assert.Equal("content of " + Allowed, await Read(url, "raw-hosted", Allowed));
    }

    [Theory]
    [InlineData("disabled")]
    [InlineData("no extension properties")]
    [InlineData("no repository name")]
    [InlineData("no workflow id")]
    [InlineData("unparsable protocol")]
    [InlineData("refused protocol")]
    public async Task DeletePipeline_DeletesNothing_WhenItCannotOrMustNotRun(string reason)
    {
        await using var harness = new Harness();
        var url = await ServerA(harness);
        // Only the two protocol cases change the scan's protocol; every other case keeps "Nexus".
        var scan = NewScan(reason switch { "unparsable protocol" => "Ftp", "refused protocol" => "JFrog", _ => "Nexus" });
        var storages = Storages(("nexus-a", url));
        switch (reason)
        {
            case "no extension properties": scan.ScanExtProps = null; break;
            case "no repository name": scan.ScanExtProps!.RepositoryName = null; break;
            case "no workflow id": scan.ScanExtProps!.WorkflowId = null; break;
            // The scan says JFrog and the source storage now holds JFrog credentials, which the
            // delete pipeline is expected to refuse.
            case "refused protocol": storages["nexus-a"] = JsonSerializer.Serialize<JFrogCredentialsMessage>(Harness.JFrog(url)); break;
        }

        // Delete stays enabled in every case except "disabled", so in each other case only the
        // named condition stops the run.
        await Send(harness, NewWorkflow(packageDelete: reason != "disabled"), scan, storages, new DeletePackagesPipelineCommandRequest { Scan = scan });

        Assert.NotNull(await Read(url, "raw-hosted", Blocked));
    }

    [Fact]
    public async Task CopyPipeline_CopiesBlockedFilesInsideOneServer_AlongTheBlockedLane()
    {
        await using var harness = new Harness();
        var url = await ServerA(harness);
        var scan = NewScan();

        // Source and destination are both "nexus-a", so the copy stays inside one server.
        await Send(harness, NewWorkflow(blockedCopy: [Connection("nexus-a", "raw-quarantine")]), scan, Storages(("nexus-a", url)),
            new CopyFilesPipelineCommandRequest { Scan = scan });

        Assert.Equal("content of " + Blocked, await Read(url, "raw-quarantine", Blocked));
        // The allowed lane has no connections, so the allowed file must not be copied.
        Assert.Null(await Read(url, "raw-quarantine", Allowed));
    }

    [Fact]
    public async Task CopyPipeline_CopiesAllowedFilesBetweenServers_AlongTheAllowedLane_FromAnyFormatIntoRaw()
    {
        await using var harness = new Harness();
        var urlA = await ServerA(harness);
        var urlB = await harness.StartServer(Harness.Repository("raw-clean"));
        var scan = NewScan();

        // The connection's source type is maven2 although the scan's repository is raw; the copy
        // is still expected because the destination is raw.
        await Send(harness, NewWorkflow(allowedCopy: [Connection("nexus-b", "raw-clean", sourceType: "maven2")]), scan, Storages(("nexus-a", urlA), ("nexus-b", urlB)),
            new CopyFilesPipelineCommandRequest { Scan = scan });

        Assert.Equal("content of " + Allowed, await Read(urlB, "raw-clean", Allowed));
        Assert.Null(await Read(urlB, "raw-clean", Blocked));
    }

    [Fact]
    public async Task CopyPipeline_SkipsOtherSourcesAndDisabledLanes_AndGoesOnPastAFormatMismatchOrMissingCredentials()
    {
        await using var harness = new Harness();
        var url = await ServerA(harness);
        var scan = NewScan();
        // The first connection has no stored credentials and the second targets a maven2
        // repository. The third names another source service, and only the fourth is valid. The
        // test expects the fourth to run despite the earlier ones.
        var workflow = NewWorkflow(allowedCopy:
        [
            Connection("nexus-without-credentials", "raw-clean"),
            Connection("nexus-a", "maven-releases", destinationType: "maven2"),
            Connection("nexus-a", "raw-other", sourceService: "other-service"),
            Connection("nexus-a", "raw-quarantine")
        ]);

        await Send(harness, workflow, scan, Storages(("nexus-a", url)), new CopyFilesPipelineCommandRequest { Scan = scan });

        // Nothing should appear in the maven2 repository, even under the bare file name.
        Assert.Null(await Read(url, "maven-releases", "good.bin"));
        Assert.Null(await Read(url, "raw-other", Allowed));
        Assert.Equal("content of " + Allowed, await Read(url, "raw-quarantine", Allowed));
        // The blocked lane has no connections, so the quarantine receives only the allowed file.
        Assert.Null(await Read(url, "raw-quarantine", Blocked));
    }

    [Fact]
    public async Task CopyPipeline_WithBothLanesOnOnePair_UploadsTheWholeFileForEachLane()
    {
        await using var harness = new Harness();
        var url = await ServerA(harness);
        var scan = NewScan();
        // The same connection array serves both lanes, so each lane uploads its own file to one
        // destination.
        ServiceConnection[] quarantine = [Connection("nexus-a", "raw-quarantine")];

        await Send(harness, NewWorkflow(blockedCopy: quarantine, allowedCopy: quarantine), scan, Storages(("nexus-a", url)),
            new CopyFilesPipelineCommandRequest { Scan = scan });

        Assert.Equal("content of " + Blocked, await Read(url, "raw-quarantine", Blocked));
        Assert.Equal("content of " + Allowed, await Read(url, "raw-quarantine", Allowed));
    }

    [Fact]
    public async Task CopyPipeline_ForAJFrogScan_IsRefusedByTheFactory_AndCopiesNothing()
    {
        await using var harness = new Harness();
        var url = await ServerA(harness);
        var scan = NewScan("JFrog");
        // The storage holds JFrog credentials to match the JFrog scan, and the copy pipeline is
        // expected to produce nothing.
        var storages = new Dictionary<string, string> { ["nexus-a"] = JsonSerializer.Serialize<JFrogCredentialsMessage>(Harness.JFrog(url)) };

        await Send(harness, NewWorkflow(blockedCopy: [Connection("nexus-a", "raw-quarantine")]), scan, storages, new CopyFilesPipelineCommandRequest { Scan = scan });

        Assert.Null(await Read(url, "raw-quarantine", Blocked));
    }
}
