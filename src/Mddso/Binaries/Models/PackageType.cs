namespace Jalridex.Mddso.Binaries.Models
{
    /// <summary>
    /// Indicates the type of binary package being processed or moved across the MDDSO infrastructure.
    /// 
    /// Packages may represent individual files or entire folder structures, depending on the
    /// structural layout of the underlying repository system.
    /// </summary>
    /// <remarks>
    /// - <see cref="File"/> – Represents a single file at a specific repository path.
    /// - <see cref="Folder"/> – Represents a folder containing multiple artifacts or nested paths.
    /// </remarks>
    public enum PackageType
    {
        /// <summary>
        /// A single file package, such as a JAR, ZIP, TAR, or other binary artifact.
        /// </summary>
        File,

        /// <summary>
        /// A folder package consisting of multiple items or nested directories.
        /// </summary>
        Folder
    }
}
