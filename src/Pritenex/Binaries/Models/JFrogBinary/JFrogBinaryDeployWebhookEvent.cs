/*
 * Wraps a deployed payload as a webhook event with type "deployed", taking the repository name, id
 * and path from the payload's repo key and path.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Jalridex.Pritenex.Binaries.Models.JFrogBinary;

public record JFrogBinaryDeployWebhookEvent(
    [property: JsonPropertyName("data")] JFrogBinaryDeployedData Data
) : JFrogBinaryWebhookEvent
{
    public JFrogBinaryDeployWebhookEvent() : this(new JFrogBinaryDeployedData()) { }

    public override string EventType => "deployed";
    
    public override string SourceRepositoryName => Data.RepoKey;
    
    /// <summary>
    /// The repo key's UTF-8 bytes in Base64, so "repo" gives "cmVwbw==".
    /// </summary>
    public override string SourceRepositoryId => Convert.ToBase64String(Encoding.UTF8.GetBytes(Data.RepoKey));
    
    public override string SourceRepositoryPath => Data.Path;
}
