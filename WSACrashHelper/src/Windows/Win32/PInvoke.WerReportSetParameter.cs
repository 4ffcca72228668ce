/*
 * Declares WerReportSetParameter, plus a string overload that pins the parameter name and value
 * for the duration of the call.
 */
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32;

internal static partial class PInvoke
{
    [DllImport("wer", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    internal static extern HRESULT WerReportSetParameter(
        nint hReportHandle,
        uint dwparamID,
        PCWSTR pwzName,
        PCWSTR pwzValue);

    internal static unsafe HRESULT WerReportSetParameter(nint hReportHandle, uint dwparamID, string pwzName, string pwzValue)
    {
        // A null value string becomes a null pointer here, which is how NativeMethods passes
        // missing fields.
        fixed (char* namePtr = pwzName)
        fixed (char* valuePtr = pwzValue)
        {
            return WerReportSetParameter(hReportHandle, dwparamID, (PCWSTR)namePtr, (PCWSTR)valuePtr);
        }
    }
}
