using System.IO;
using System.Linq;
using Stubs;

namespace Windows.ApplicationModel;

/// <summary>
/// Stand-in for Windows' Package (Windows.ApplicationModel), which runs on Windows alone. A package
/// is installed when its folder holds a file "version" with Major.Minor.Build.Revision.
/// </summary>
public class Package
{
    internal Package(string folder)
    {
        ushort[] parts = File.ReadAllText(Path.Combine(folder, "version")).Trim().Split('.').Select(ushort.Parse).ToArray();
        Id = new PackageId { Version = new PackageVersion { Major = parts[0], Minor = parts[1], Build = parts[2], Revision = parts[3] } };
    }

    /// <summary>
    /// The package that this process runs as; throws when it runs as none.
    /// </summary>
    public static Package Current => new Package(PackageFolders.Current);

    public PackageId Id { get; }
}

public class PackageId
{
    public PackageVersion Version { get; internal set; }
}

public struct PackageVersion
{
    public ushort Major;
    public ushort Minor;
    public ushort Build;
    public ushort Revision;
}
