using Stubs;
using Windows.Storage;

namespace Windows.Management.Core;

/// <summary>
/// Stand-in for Windows' ApplicationDataManager, which runs on Windows alone: opens the data of
/// another package by its family name.
/// </summary>
public static class ApplicationDataManager
{
    public static ApplicationData CreateForPackageFamily(string packageFamilyName) => new ApplicationData(PackageFolders.Of(packageFamilyName));
}
