using Mddso.Common.Models;
namespace Jalridex.Mddso.Binaries.Helpers;

/// <summary>
/// Represents a copy lane for binaries that has been activated.
/// <param name="Name">Name of the copy lane.</param>
/// <param name="Connection"><see cref="ServiceConnection"/> representing the other end of the copy lane.</param>
/// </summary>
internal sealed record ActivatedCopyLane(string Name, ServiceConnection Connection);
