using Stubs;

namespace DesktopBridge;

/// <summary>
/// Stand-in for the DesktopBridge.Helpers library, which the registry does not serve: the process
/// runs as a package when PACKAGE_FAMILY_NAME names one.
/// </summary>
public class Helpers
{
    public bool IsRunningAsUwp() => PackageFolders.CurrentFamilyName != null;
}
