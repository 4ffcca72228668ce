/*
 * Declares the Kernel32 CloseHandle import, loaded only from System32, with the last Win32 error
 * saved.
 */
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32;

internal static partial class PInvoke
{
    [DllImport("Kernel32", ExactSpelling = true, SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    internal static extern BOOL CloseHandle(HANDLE hObject);
}
