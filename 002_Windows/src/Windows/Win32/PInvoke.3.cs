using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.System.ErrorReporting;

namespace Windows.Win32;

internal static partial class PInvoke
{
    /// <summary>
    /// Writes the new report handle through phReportHandle, which must later go to
    /// WerReportCloseHandle.
    /// </summary>
    [DllImport("wer", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    internal static unsafe extern HRESULT WerReportCreate(
        PCWSTR pwzEventType,
        WER_REPORT_TYPE repType,
        [Optional] WER_REPORT_INFORMATION* pReportInformation,
        nint* phReportHandle);
}
