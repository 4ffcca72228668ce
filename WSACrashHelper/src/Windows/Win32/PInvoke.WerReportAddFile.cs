/*
 * Declares the WerReportAddFile import from wer.dll, plus a string overload that pins the path for
 * the call and returns the HRESULT unchanged.
 */
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.System.ErrorReporting;

namespace Windows.Win32;

internal static partial class PInvoke
{
    [DllImport("wer", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    internal static extern HRESULT WerReportAddFile(
        nint hReportHandle,
        PCWSTR pwzPath,
        WER_FILE_TYPE repFileType,
        WER_FILE dwFileFlags);

    internal static unsafe HRESULT WerReportAddFile(nint hReportHandle, string pwzPath, WER_FILE_TYPE repFileType, WER_FILE dwFileFlags)
    {
        // A null path reaches the native call as a null pointer, since fixed on a null string
        // yields null.
        fixed (char* pathPtr = pwzPath)
        {
            return WerReportAddFile(hReportHandle, (PCWSTR)pathPtr, repFileType, dwFileFlags);
        }
    }
}
