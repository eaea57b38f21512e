using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using MediatR;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Binaries.Mediator.CopyPackage.CopyInService;

/// <summary>
/// Copies a file from one repository to another of the same server, with the one set of
/// credentials.
/// </summary>
public sealed class CopyFileInServiceCommandRequest : IRequest<RpcResponse>
{
    public required CredentialsMessage Credentials { get; init; }
    public string RepositoryType { get; init; } = "";
    public required string SourceRepository { get; init; }
    public required string DestinationRepository { get; init; }
    public required string Path { get; init; }
    public required string ProtocolType { get; init; }
    public Workflow? Workflow { get; init; }
}
