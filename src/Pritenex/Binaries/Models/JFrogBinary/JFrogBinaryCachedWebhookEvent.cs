/*
 * Wraps a cached payload as a webhook event with type "cached", taking the repository name, id and
 * path straight from the payload's repo key and path.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Jalridex.Pritenex.Binaries.Models.JFrogBinary;

public record JFrogBinaryCachedWebhookEvent(
    [property: JsonPropertyName("data")] JFrogBinaryCachedData Data
) : JFrogBinaryWebhookEvent
{
    public JFrogBinaryCachedWebhookEvent() : this(new JFrogBinaryCachedData()) { }
    
    public override string EventType => "cached";
    
    public override string SourceRepositoryName => Data.RepoKey;
    
    /// <summary>
    /// The id is the repo key's UTF-8 bytes in Base64, so "abc" becomes "YWJj".
    /// </summary>
    public override string SourceRepositoryId => Convert.ToBase64String(Encoding.UTF8.GetBytes(Data.RepoKey));
    
    public override string SourceRepositoryPath => Data.Path;
}
