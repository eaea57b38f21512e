/*
 * One version of a package, keyed by package and version name.
 */
namespace Jalridex.Mddso.Binaries.Models.JFrogBinary;

[Serializable]
public sealed record JFrogPackageVersion(string PackageName, string VersionName);
