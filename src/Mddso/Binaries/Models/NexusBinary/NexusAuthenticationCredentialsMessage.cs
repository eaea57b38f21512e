/*
 * Credential messages scoped to a Nexus domain, serialized polymorphically through a
 * CredentialsType discriminator. The only registered subtype, with value 0, carries a basic-auth
 * username and a wrapped password secret.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Mddso.Common.Exceptions;
using Mddso.Common.Helpers;
using Mddso.Common.Services.Interfaces.ServiceSpecific;

namespace Jalridex.Mddso.Binaries.Models.NexusBinary;

[JsonPolymorphic(TypeDiscriminatorPropertyName = "CredentialsType")]
[JsonDerivedType(typeof(NexusBasicAuthCredentialsMessage), 0)]
public abstract record NexusCredentialsMessage : CredentialsMessage
{
    public string Domain { get; init; }

    protected NexusCredentialsMessage(CredentialsType CredentialsType, string Domain) : base(CredentialsType)
    {
        this.Domain = Domain;
    }
}

[Serializable]
public sealed record NexusBasicAuthSecret(string Password);

[Serializable]
public sealed record NexusBasicAuthCredentialsMessage : NexusCredentialsMessage
{
    public string Username { get; init; }

    [JsonConverter(typeof(JsonStringConverter<NexusBasicAuthSecret>))]
    public NexusBasicAuthSecret? Secret { get; init; }

    /// <summary>
    /// Password is derived from Secret and excluded from JSON, so the password is serialized only
    /// inside Secret.
    /// </summary>
    [JsonIgnore]
    public string Password => Secret?.Password ?? throw 
        new InvalidCredentialsPayloadException(typeof(NexusBasicAuthCredentialsMessage), nameof(Secret));

    public string? FilterValue { get; init; }

    /// <summary>
    /// The credentials type is fixed to BasicAuth, and FilterValue defaults to null when omitted.
    /// </summary>
    public NexusBasicAuthCredentialsMessage(
        string Domain,
        string Username,
        NexusBasicAuthSecret Secret,
        string? FilterValue = null) : base(CredentialsType.BasicAuth, Domain)
    {
        this.Username = Username;
        this.Secret = Secret;
        this.FilterValue = FilterValue;
    }
}
