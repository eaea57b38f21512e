/*
 * Wraps a delete payload as a webhook event with type "deleted", reporting the payload's repo key
 * as the repository name and its path as the repository path.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Jalridex.Pritenex.Binaries.Models.JFrogBinary;

public record JFrogBinaryDeleteWebhookEvent(
    [property: JsonPropertyName("data")] JFrogBinaryDeleteData Data
) : JFrogBinaryWebhookEvent
{
    public JFrogBinaryDeleteWebhookEvent() : this(new JFrogBinaryDeleteData()) { }
    
    public override string EventType => "deleted";
    
    public override string SourceRepositoryName => Data.RepoKey;
    
    /// <summary>
    /// The Base64 text of the repo key's UTF-8 bytes, so "abc" gives "YWJj".
    /// </summary>
    public override string SourceRepositoryId => Convert.ToBase64String(Encoding.UTF8.GetBytes(Data.RepoKey));
    
    public override string SourceRepositoryPath => Data.Path;
}
