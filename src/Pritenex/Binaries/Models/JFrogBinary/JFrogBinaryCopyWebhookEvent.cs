using Pritenex.Common.Extensions;
using System.Text.Json.Serialization;

namespace Jalridex.Pritenex.Binaries.Models.JFrogBinary;

public record JFrogBinaryCopyWebhookEvent(
    [property: JsonPropertyName("data")] JFrogBinaryCopyData Data
) : JFrogBinaryWebhookEvent
{
    public JFrogBinaryCopyWebhookEvent() : this(new JFrogBinaryCopyData()) { }
    
    public override string EventType => "copied";
    
    // targetRepoPath in this case is a full path such as apt-dev-local/ubuntu/dists/dev/Release
    // The path format for the webhook events is {repoName}/{repoPath}
    public override string SourceRepositoryName => Data.TargetRepoPath[..Data.TargetRepoPath.IndexOf('/')];
    
    public override string SourceRepositoryId => SourceRepositoryName.EncodeToBase64();
    
    /// <summary>
    /// Splits after the first '/', giving "apt-dev-local" and "ubuntu/dists/dev/Release". Without a
    /// '/', the name and Id slices throw, while this returns the whole string.
    /// </summary>
    public override string SourceRepositoryPath => Data.TargetRepoPath[(Data.TargetRepoPath.IndexOf('/') + 1)..];
}
