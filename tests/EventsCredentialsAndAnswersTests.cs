/*
 * Tests the JFrog webhook event models, the credentials deserializer, and the answers given to
 * questions about protocol validity, capabilities and same location. The webhook tests deserialize
 * fixed JSON payloads and check which repository and path each event reports. The credentials
 * tests round-trip JSON for both protocols. The rest read the answers of services resolved from a
 * fresh harness. No test here starts a repository server.
 */
using System.Text.Json;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Exceptions;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Jalridex.Mddso.Binaries.Helpers;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.Models.NexusBinary;
using Jalridex.Pritenex.Binaries.Models.JFrogBinary;

namespace Binaries.Tests;

public class EventsCredentialsAndAnswersTests
{
    [Theory]
    [InlineData(typeof(JFrogBinaryDeployWebhookEvent), "deployed")]
    [InlineData(typeof(JFrogBinaryCachedWebhookEvent), "cached")]
    [InlineData(typeof(JFrogBinaryDeleteWebhookEvent), "deleted")]
    public void WebhookEvents_GiveTheRepositoryOfTheirPayload(Type eventType, string expectedEventType)
    {
        // The payload's event_type is "x", yet each class reports its own event type. The
        // repository id is derived from repo_key rather than read from the payload.
        const string payload = """{"event_type":"x","data":{"repo_key":"libs","path":"a/b.jar","name":"b.jar","sha256":"00","size":3}}""";

        var webhookEvent = (JFrogBinaryWebhookEvent)JsonSerializer.Deserialize(payload, eventType)!;

        Assert.Equal((expectedEventType, "libs", "bGlicw==", "a/b.jar"),
            (webhookEvent.EventType, webhookEvent.SourceRepositoryName, webhookEvent.SourceRepositoryId, webhookEvent.SourceRepositoryPath));
    }

    [Fact]
    public void CopiedWebhookEvent_SplitsTheTargetRepositoryPath()
    {
        // For a copy, the first segment of target_repo_path is the reported repository and the
        // rest is the path. The source repo_key "src" is not what is reported, and "copied" comes
        // from the class, since the payload has no event_type.
        const string payload = """{"data":{"repo_key":"src","path":"p","name":"Release","size":1,"source_repo_path":"src/p","target_repo_path":"apt-dev-local/ubuntu/dists/dev/Release"}}""";

        var webhookEvent = JsonSerializer.Deserialize<JFrogBinaryCopyWebhookEvent>(payload)!;

        Assert.Equal(("copied", "apt-dev-local", "YXB0LWRldi1sb2NhbA==", "ubuntu/dists/dev/Release"),
            (webhookEvent.EventType, webhookEvent.SourceRepositoryName, webhookEvent.SourceRepositoryId, webhookEvent.SourceRepositoryPath));
    }

    [Fact]
    public async Task Credentials_RoundTripThroughTheirJson_AndBadJsonOrTheWrongProtocolGivesFalse()
    {
        await using var harness = new Harness();
        var deserializer = harness.Get<ICredentialsDeserializer>();
        // Both messages are serialized through their base types, the form in which they are stored
        // and later deserialized.
        var nexusJson = JsonSerializer.Serialize<NexusCredentialsMessage>(Harness.Nexus("http://nexus/"));
        var jFrogJson = JsonSerializer.Serialize<JFrogCredentialsMessage>(Harness.JFrog("http://jfrog/"));

        Assert.True(deserializer.TryDeserializeCredentials(nexusJson, ProtocolType.Nexus, out var nexus));
        Assert.True(deserializer.TryDeserializeCredentials(jFrogJson, ProtocolType.JFrog, out var jFrog));
        // In the Nexus JSON, Secret holds a string that begins with "{", so the password travels
        // inside that string, not as a field of its own.
        Assert.Contains("\"Secret\":\"{", nexusJson);
        Assert.Equal(("http://nexus/", "admin", Harness.Password), (((NexusBasicAuthCredentialsMessage)nexus!).Domain, ((NexusBasicAuthCredentialsMessage)nexus).Username, ((NexusBasicAuthCredentialsMessage)nexus).Password));
        // The deserialized JFrog message compares equal to a freshly built one, so every field
        // survives the round trip.
        Assert.Equal(Harness.JFrog("http://jfrog/"), jFrog);
        // Unreadable JSON, and JSON of the other protocol in either direction, give false instead
        // of throwing.
        Assert.False(deserializer.TryDeserializeCredentials("{not json", ProtocolType.Nexus, out _));
        Assert.False(deserializer.TryDeserializeCredentials(nexusJson, ProtocolType.JFrog, out _));
        Assert.False(deserializer.TryDeserializeCredentials(jFrogJson, ProtocolType.Nexus, out _));
    }

    [Fact]
    public async Task NexusCredentials_WithoutSecret_ThrowOnPassword()
    {
        await using var harness = new Harness();

        // This JSON has no Secret field. The return value is not asserted; the test checks only
        // that reading Password then throws.
        harness.Get<ICredentialsDeserializer>().TryDeserializeCredentials("""{"CredentialsType":0,"Domain":"http://nexus/","Username":"admin"}""", ProtocolType.Nexus, out var credentials);

        Assert.Throws<InvalidCredentialsPayloadException>(() => ((NexusBasicAuthCredentialsMessage)credentials!).Password);
    }

    [Fact]
    public async Task ProtocolAnswers_NameJFrogAndNexus()
    {
        await using var harness = new Harness();
        var validator = harness.Get<IProtocolValidator>();
        var resolver = harness.Get<IServiceCapabilityResolver>();

        Assert.True(validator.IsValid(ProtocolType.JFrog).IsValid);
        Assert.True(validator.IsValid(ProtocolType.Nexus).IsValid);
        var s3 = validator.IsValid(ProtocolType.S3);
        Assert.False(s3.IsValid);
        // Pins the exact text, including the protocol list and the name of the protocol that was
        // refused.
        Assert.Equal("The handler supports only the JFrog, Nexus protocols type. Provided protocol type: S3.", s3.ErrorMessage);
        // Both lists are compared in order: download then upload, and JFrog then Nexus.
        Assert.Equal([ServiceCapability.DownloadFiles, ServiceCapability.UploadFiles], resolver.GetSupportedCapabilities());
        Assert.Equal([ProtocolType.JFrog, ProtocolType.Nexus], resolver.GetSupportedProtocolTypes());
    }

    [Fact]
    public async Task SameLocation_ComparesJFrogServerUrls_AndRefusesOtherStoragesOnlyWhenThereIsAList()
    {
        await using var harness = new Harness();
        var comparer = harness.Get<IServiceEqualityComparer>();
        // The current server URL ends with a slash, while the candidates have none.
        var current = new JFrogStorageMessage { ServerUrl = "https://jfrog.example/" };

        // The result is true because the second URL matches once case and the trailing slash are
        // ignored. One match in the list is enough.
        Assert.True(comparer.HasSameLocation(current, [new JFrogStorageMessage { ServerUrl = "https://other.example" }, new JFrogStorageMessage { ServerUrl = "https://JFROG.example" }]));
        // No JFrog storage here matches, and the plain StorageMessage in the list gives false
        // instead of an exception.
        Assert.False(comparer.HasSameLocation(current, [new JFrogStorageMessage { ServerUrl = "https://other.example" }, new StorageMessage()]));
        // A current storage that is not a JFrog message gives false against an empty list, but
        // throws once the list holds an entry.
        Assert.False(comparer.HasSameLocation(new StorageMessage(), []));
        Assert.Throws<InvalidOperationException>(() => comparer.HasSameLocation(new StorageMessage(), [current]));
    }
}
