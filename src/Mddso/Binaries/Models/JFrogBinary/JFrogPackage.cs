/*
 * A package identified by its name alone, with no version.
 */
namespace Jalridex.Mddso.Binaries.Models.JFrogBinary;

[Serializable]
public sealed record JFrogPackage(string Name);
