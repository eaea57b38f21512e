namespace Jalridex.Pritenex.Binaries.Models.JFrogBinary;

/// <summary>
/// A JFrog webhook event, by its event type, with the repository that it is about.
/// </summary>
public abstract record JFrogBinaryWebhookEvent
{
    public abstract string EventType { get; }

    public abstract string SourceRepositoryName { get; }

    public abstract string SourceRepositoryId { get; }

    public abstract string SourceRepositoryPath { get; }
}
