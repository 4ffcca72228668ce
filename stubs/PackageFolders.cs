using System;
using System.IO;

namespace Stubs;

/// <summary>
/// Part of the stand-ins for Windows' package API (see the README): where a package's files live on
/// this machine. Windows keeps them in %LOCALAPPDATA%\Packages\&lt;family&gt;; here they are in the
/// same place under Environment.SpecialFolder.LocalApplicationData.
/// </summary>
internal static class PackageFolders
{
    /// <summary>
    /// The family of the package that this process runs as, from PACKAGE_FAMILY_NAME; null when it
    /// runs as none.
    /// </summary>
    internal static string? CurrentFamilyName => Environment.GetEnvironmentVariable("PACKAGE_FAMILY_NAME") is { Length: > 0 } name ? name : null;

    internal static string Current => Of(CurrentFamilyName ?? throw new InvalidOperationException("The process has no package identity."));

    internal static string Of(string familyName) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", familyName);
}
