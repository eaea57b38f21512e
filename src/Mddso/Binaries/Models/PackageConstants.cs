namespace Jalridex.Mddso.Binaries.Models;

public static class PackageConstants
{
    /// <summary>
    /// Lower-case repository package type to the layout of its packages: Folder where a version is
    /// a folder of files, File where each file stands alone.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, PackageType> RepositoryPackageTypes = new Dictionary<string, PackageType>
    {
        ["maven"] = PackageType.Folder,
        ["gradle"] = PackageType.Folder,
        ["ivy"] = PackageType.Folder,
        ["sbt"] = PackageType.Folder,
        ["docker"] = PackageType.Folder,
        ["helm"] = PackageType.File,
        ["npm"] = PackageType.File,
        ["nuget"] = PackageType.File,
        ["pypi"] = PackageType.File,
        ["generic"] = PackageType.File
    };
}
