// Example host: does the host framework's part (registrations, in-memory stores, inputs from files)
// and runs one job of the binaries module. Logs go to standard error, results to standard output.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mddso.Common;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using MediatR;
using Jalridex.Mddso.Binaries;
using Jalridex.Mddso.Binaries.Handlers.Interfaces;
using Jalridex.Mddso.Binaries.Handlers.JFrogBinary.Interfaces;
using Jalridex.Mddso.Binaries.Handlers.NexusBinary.Interfaces;
using Jalridex.Mddso.Binaries.Helpers;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.Models.NexusBinary;
using Jalridex.Mddso.Binaries.Models.Remediation;
using Jalridex.Pritenex.Binaries.Models.JFrogBinary;

// The scanned list set by "--scanned" and the storage message passed to enumerate both use this
// one id, so the list applies to the storage being enumerated.
const string StorageId = "example-storage";
// Used only to print the enumerated content.
var indented = new JsonSerializerOptions { WriteIndented = true };

// Both calls configure the console logger: one line per entry, and every level from Trace up
// written to standard error, which leaves standard output for results.
await using var provider = new ServiceCollection()
    .AddLogging(logging => logging.AddSimpleConsole(options => options.SingleLine = true)
        .AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace))
    .AddHostStandIns()
    .AddBinaries()
    .BuildServiceProvider();
// Every service below comes from this one scope. Disposal runs in reverse order, so the scope is
// disposed before the provider.
await using var scope = provider.CreateAsyncScope();
var services = scope.ServiceProvider;

// The first matching case wins. A case whose guard fails (unknown protocol name, odd option count)
// falls through to later cases and finally to Usage, which exits with 2.
switch (args)
{
    // TryProtocol ignores case, so "jfrog" and "JFrog" resolve alike, and the parsed value keys
    // the strategy lookup.
    case ["test-connection", var protocolName, var credentialsFile] when TryProtocol(protocolName, out var protocol):
        // The service name is the credentials file name without its extension; for example,
        // "prod.json" gives "prod".
        var connection = await services.GetRequiredKeyedService<ITestConnectionStrategy>(protocol).TestConnection(
            new TestConnectionCommandRequest { Credentials = ReadCredentials(credentialsFile, protocol), Service = Path.GetFileNameWithoutExtension(credentialsFile) },
            CancellationToken.None);
        // The exit code is 0 whatever the result; only the printed line shows success or failure.
        Console.WriteLine($"{connection.Result}: {connection.ResponseMessage}");
        return 0;

    // Everything after the credentials file is read as name/value pairs, so the count must be
    // even. For example, "--search" alone has no value and ends in Usage.
    case ["enumerate", var protocolName, var credentialsFile, .. var options] when TryProtocol(protocolName, out var protocol) && options.Length % 2 == 0:
        // Pair i maps options[2i] to options[2i+1]; for example,
        // ["--search","lib","--page-size","50"] gives {--search: lib, --page-size: 50}. A repeated
        // option name makes ToDictionary throw ArgumentException.
        var option = Enumerable.Range(0, options.Length / 2).ToDictionary(i => options[2 * i], i => options[2 * i + 1]);
        if (option.TryGetValue("--scanned", out var scanned))
        {
            // "a,b" becomes ["a","b"] and replaces any earlier list for the storage; empty pieces
            // from "a,,b" are kept.
            services.GetRequiredService<RepositoryHelper>().ScannedRepositories[StorageId] = [.. scanned.Split(',')];
        }
        // Pagination exists only when --page-size is given, so --cursor alone is ignored.
        // ushort.Parse throws on non-numbers and on values above 65535.
        var content = await services.GetRequiredKeyedService<IEnumerateStorageContentStrategy>(protocol).EnumerateStorageContent(
            new StorageMessage { Id = StorageId, Name = "example" },
            new EnumerateStorageContentEvent
            {
                Search = option.GetValueOrDefault("--search"),
                Pagination = option.TryGetValue("--page-size", out var pageSize)
                    ? new Pagination { PageSize = ushort.Parse(pageSize), Cursor = option.GetValueOrDefault("--cursor") }
                    : null
            },
            ReadCredentials(credentialsFile, protocol));
        Console.WriteLine($"{content.Result}: {content.ResponseMessage}");
        // When Content is null, an empty line is printed.
        Console.WriteLine(content.Content?.ToJsonString(indented));
        return 0;

    case ["workspaces", var protocolName, var credentialsFile] when TryProtocol(protocolName, out var protocol):
        // Refusal turns a NotSupportedException from the strategy into a printed refusal with exit
        // code 0.
        return await Refusal(() => services.GetRequiredKeyedService<IEnumerateWorkspaceStrategy>(protocol)
            .EnumerateWorkspaces(ReadCredentials(credentialsFile, protocol)));

    case ["references", var credentialsFile]:
        // This command is fixed to JFrog: the file is read as JFrog credentials, and new() is the
        // strategy's default request.
        return await Refusal(() => services.GetRequiredKeyedService<IEnumerateReferencesStrategy>(ProtocolType.JFrog)
            .EnumerateReferences(new(), ReadCredentials(credentialsFile, ProtocolType.JFrog), CancellationToken.None));

    // At most one optional package path is allowed; more arguments fall through to Usage.
    case ["discover", var credentialsFile, var repository, .. var packagePath] when packagePath.Length <= 1:
        // The credentials go in as raw file text, not through ReadCredentials, so the discovery
        // helper builds the storage message from the JSON string.
        var storageMessage = services.GetRequiredService<DiscoveryHelperBase>().GetDiscoveryStorageMessage(
            new GenericStorage { Name = "example", ProtocolType = ProtocolType.JFrog, Credentials = File.ReadAllText(credentialsFile) });
        // The JFrog operator is resolved from the container and handed to the handler explicitly.
        var discovery = await services.GetRequiredService<IDiscoveryHandler>().Handle(services.GetRequiredService<IJFrogOperator>(), new DiscoveryData
        {
            ScanMessage = new ScanMessage { Id = "example-scan" },
            StorageMessage = storageMessage,
            StorageSpecificDiscoveryData = new JFrogDiscoveryData { RepositoryId = repository, RepositoryName = repository, PackagePath = packagePath.FirstOrDefault() }
        });
        Console.WriteLine(discovery.DiscoveryRequestFinishedState);
        // Prints one line per discovered object; StorageMetadata is serialized with the default
        // options.
        discovery.DiscoveredObjects.ForEach(found => Console.WriteLine($"{found.ScanId} {found.Path} {found.DownloadUrl} {JsonSerializer.Serialize(found.StorageMetadata)}"));
        return 0;

    case ["assets", var credentialsFile, var repository]:
        // The cast needs the deserializer to return NexusCredentialsMessage for Nexus; any other
        // type throws InvalidCastException.
        var assets = await services.GetRequiredService<INexusOperator>().GetAllAssetsForRepository(
            (NexusCredentialsMessage)ReadCredentials(credentialsFile, ProtocolType.Nexus), repository);
        assets.ForEach(asset => Console.WriteLine($"{asset.Id} {asset.Path} {asset.DownloadUrl}"));
        // The count follows the list, so an empty repository prints only "0 assets".
        Console.WriteLine($"{assets.Count} assets");
        return 0;

    // The file must hold top-level "scan", "workflow", "files" and "storages" properties, read
    // with the Web options (camelCase names, case-insensitive matching).
    case ["remediate", var scanFile]:
        var input = JsonNode.Parse(File.ReadAllText(scanFile))!;
        var scan = input["scan"].Deserialize<Scan>(JsonSerializerOptions.Web)!;
        var workflow = input["workflow"].Deserialize<Workflow>(JsonSerializerOptions.Web)!;
        // The stores are filled before any mediator send, each entry keyed by an id from the same
        // file; a repeated id overwrites the earlier entry.
        services.GetRequiredService<InMemoryWorkflowRepository>()[workflow.Id] = workflow;
        services.GetRequiredService<InMemoryScanFiles>()[scan.Id] = input["files"].Deserialize<List<FileWithScanResult>>(JsonSerializerOptions.Web)!;
        // Each property of "storages" maps a storage id to its credentials object, stored as
        // compact JSON text; for example, {"s1": {...}} stores s1 with that object's JSON string.
        foreach (var (storageId, credentials) in input["storages"]!.AsObject())
        {
            services.GetRequiredService<InMemoryStorageClient>()[storageId] = credentials!.ToJsonString();
        }
        var mediator = services.GetRequiredService<IMediator>();
        // Copies first, so that the blocked lane still finds the files that the delete then removes.
        await mediator.Send(new CopyFilesPipelineCommandRequest { Scan = scan });
        await mediator.Send(new DeletePackagesPipelineCommandRequest { Scan = scan });
        Console.WriteLine($"Remediation of scan {scan.Id} done");
        return 0;

    case ["webhook", var payloadFile]:
        var payload = File.ReadAllText(payloadFile);
        // The event_type value picks the concrete event type. Input that is not JSON makes Parse
        // throw, and an event_type that is not a string makes GetValue throw.
        Type? eventType = JsonNode.Parse(payload)?["event_type"]?.GetValue<string>() switch
        {
            "deployed" => typeof(JFrogBinaryDeployWebhookEvent),
            "cached" => typeof(JFrogBinaryCachedWebhookEvent),
            "deleted" => typeof(JFrogBinaryDeleteWebhookEvent),
            "copied" => typeof(JFrogBinaryCopyWebhookEvent),
            _ => null
        };
        // A missing or unknown event_type exits through Usage with code 2.
        if (eventType is null) return Usage();
        // Deserialized with the default, case-sensitive options, unlike the Web options used for
        // remediate; the cast assumes each of the four types derives from JFrogBinaryWebhookEvent.
        var webhookEvent = (JFrogBinaryWebhookEvent)JsonSerializer.Deserialize(payload, eventType)!;
        Console.WriteLine($"{webhookEvent.EventType} {webhookEvent.SourceRepositoryName} {webhookEvent.SourceRepositoryId} {webhookEvent.SourceRepositoryPath}");
        return 0;

    case ["supports", var protocolName] when TryProtocol(protocolName, out var protocol):
        var validation = services.GetRequiredService<IProtocolValidator>().IsValid(protocol);
        var resolver = services.GetRequiredService<IServiceCapabilityResolver>();
        Console.WriteLine($"{protocol} valid: {validation.IsValid} {validation.ErrorMessage}");
        // The capabilities and protocols come from the resolver alone and do not depend on the
        // protocol asked about.
        Console.WriteLine($"Capabilities: {string.Join(", ", resolver.GetSupportedCapabilities())}; protocols: {string.Join(", ", resolver.GetSupportedProtocolTypes())}");
        return 0;

    // At least two urls are needed: the first is compared with each of the others.
    case ["same-location", var url, .. var others] when others.Length > 0:
        // Each url is wrapped in a JFrogStorageMessage with only ServerUrl set.
        var sameLocation = services.GetRequiredService<IServiceEqualityComparer>().HasSameLocation(
            new JFrogStorageMessage { ServerUrl = url }, others.Select(other => new JFrogStorageMessage { ServerUrl = other }));
        Console.WriteLine($"Same location: {sameLocation}");
        return 0;

    default:
        return Usage();
}

// Enum.TryParse also accepts numeric strings, so "0", or even a number outside the defined values,
// parses successfully.
static bool TryProtocol(string name, out ProtocolType protocol) => Enum.TryParse(name, true, out protocol);

// A local function because it uses the scoped services. A rejected file throws
// InvalidDataException naming the file and protocol, which no case catches, so the process ends
// with that exception.
CredentialsMessage ReadCredentials(string file, ProtocolType protocol)
    => services.GetRequiredService<ICredentialsDeserializer>().TryDeserializeCredentials(File.ReadAllText(file), protocol, out var credentials)
        ? credentials!
        : throw new InvalidDataException($"{file} holds no {protocol} credentials.");

// Only NotSupportedException is caught; other exceptions propagate. Both paths return 0, so a
// refusal is not an error exit.
static async Task<int> Refusal(Func<Task> call)
{
    try
    {
        await call();
        return 0;
    }
    catch (NotSupportedException ex)
    {
        Console.WriteLine($"Refused: {ex.Message}");
        return 0;
    }
}

// Written to standard error with exit code 2, which sets bad arguments apart from the 0 returned
// by every handled command.
static int Usage()
{
    Console.Error.WriteLine("usage: Host test-connection|workspaces <jfrog|nexus> <credentials.json> | enumerate <jfrog|nexus> <credentials.json> [--search S] [--page-size N] [--cursor C] [--scanned a,b]"
        + " | references <credentials.json> | discover <jfrog-credentials.json> <repository> [package-path] | assets <nexus-credentials.json> <repository>"
        + " | remediate <scan.json> | webhook <payload.json> | supports <protocol> | same-location <url> <url>...");
    return 2;
}
