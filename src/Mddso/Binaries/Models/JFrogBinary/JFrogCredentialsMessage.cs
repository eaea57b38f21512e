/*
 * JFrog credentials in their stored JSON form: the base holds the server domain, and the
 * CredentialsType discriminator picks which concrete record is built.
 */
using System.Text.Json.Serialization;
using Mddso.Common.Services.Interfaces.ServiceSpecific;

namespace Jalridex.Mddso.Binaries.Models.JFrogBinary;

/// <summary>
/// Serialized with a CredentialsType discriminator, where 1 selects the access-token record.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "CredentialsType")]
[JsonDerivedType(typeof(JFrogAccessTokenTypeCredentialsMessage), 1)]
public abstract record JFrogCredentialsMessage : CredentialsMessage
{
    public string Domain { get; init; }

    protected JFrogCredentialsMessage(CredentialsType CredentialsType, string Domain) : base(CredentialsType)
    {
        this.Domain = Domain;
    }
}

[Serializable]
public sealed record JFrogAccessTokenTypeCredentialsMessage : JFrogCredentialsMessage
{
    public string AccessToken { get; init; }

    /// <summary>
    /// System.Text.Json matches these parameters to the Domain and AccessToken properties by name,
    /// so renaming only one side makes deserialization throw.
    /// </summary>
    public JFrogAccessTokenTypeCredentialsMessage(string Domain, string AccessToken) : base(CredentialsType.AccessToken, Domain)
    {
        this.AccessToken = AccessToken;
    }
}
