using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using MediatR;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Binaries.Mediator.CopyPackage.CopyBetweenServices;

/// <summary>
/// Copies a file from a repository of one server to a repository of another: downloaded with the
/// source credentials, uploaded with the destination's.
/// </summary>
public sealed class CopyFileBetweenServicesCommandRequest : IRequest<RpcResponse>
{
    public required CredentialsMessage SourceCredentials { get; init; }
    public required CredentialsMessage DestinationCredentials { get; init; }
    public string SourceRepositoryType { get; init; } = "";
    public required string SourceRepository { get; init; }
    public required string DestinationRepository { get; init; }
    public required string Path { get; init; }
    public required string SourceServiceId { get; init; }
    public required string DestinationServiceId { get; init; }
    public required string ProtocolType { get; init; }
    public Workflow? Workflow { get; init; }
}
