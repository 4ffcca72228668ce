using System.Collections.Generic;
using System.IO;
using Stubs;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment;

/// <summary>
/// Stand-in for Windows' PackageManager, which runs on Windows alone: a package counts as installed
/// when its folder holds a version file.
/// </summary>
public class PackageManager
{
    /// <summary>
    /// The user is not looked at: every package here belongs to the user who runs the process.
    /// </summary>
    public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName)
    {
        string folder = PackageFolders.Of(packageFamilyName);
        return File.Exists(Path.Combine(folder, "version")) ? new[] { new Package(folder) } : new Package[0];
    }
}
