/*
 * Input for deleting one package at Path in the repository RepositoryKey, authenticated with
 * Credentials; RepositoryType may be left null.
 */
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;

namespace Jalridex.Mddso.Binaries.Models.Remediation;

public sealed class DeletePackageCommandRequest
{
    public required CredentialsMessage Credentials { get; init; }
    public required string Path { get; init; }
    public required string RepositoryKey { get; init; }
    public string? RepositoryType { get; init; }
    public ProtocolType ProtocolType { get; init; }
}
