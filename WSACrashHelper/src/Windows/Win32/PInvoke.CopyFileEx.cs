/*
 * Declares CopyFileExW from Kernel32 and adds a string overload that pins both paths for the call.
 * The result is nonzero on success, and SetLastError keeps the Win32 error for
 * Marshal.GetLastWin32Error.
 */
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.FileSystem;

namespace Windows.Win32;

internal static partial class PInvoke
{
    [DllImport("Kernel32", EntryPoint = "CopyFileExW", ExactSpelling = true, SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    internal static unsafe extern BOOL CopyFileEx(
        PCWSTR lpExistingFileName,
        PCWSTR lpNewFileName,
        LPPROGRESS_ROUTINE lpProgressRoutine,
        [Optional] void* lpData,
        [Optional] int* pbCancel,
        uint dwCopyFlags);

    internal static unsafe BOOL CopyFileEx(string lpExistingFileName, string lpNewFileName, LPPROGRESS_ROUTINE lpProgressRoutine, void* lpData, int* pbCancel, uint dwCopyFlags)
    {
        // The pinned pointers are valid only inside this block, so the native call must finish
        // here. A null path becomes a null pointer.
        fixed (char* existingFileNamePtr = lpExistingFileName)
        fixed (char* newFileNamePtr = lpNewFileName)
        {
            return CopyFileEx((PCWSTR)existingFileNamePtr, (PCWSTR)newFileNamePtr, lpProgressRoutine, lpData, pbCancel, dwCopyFlags);
        }
    }
}
