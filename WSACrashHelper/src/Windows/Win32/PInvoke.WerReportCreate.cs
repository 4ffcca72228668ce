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

    /// <summary>
    /// Pins the event type for this call only and passes a copy of the information block, or a null
    /// pointer when none is given.
    /// </summary>
    internal static unsafe HRESULT WerReportCreate(string pwzEventType, WER_REPORT_TYPE repType, WER_REPORT_INFORMATION? pReportInformation, out nint phReportHandle)
    {
        WER_REPORT_INFORMATION reportInformation = pReportInformation.GetValueOrDefault();
        nint reportHandle;
        fixed (char* eventTypePtr = pwzEventType)
        {
            HRESULT result = WerReportCreate((PCWSTR)eventTypePtr, repType, pReportInformation.HasValue ? &reportInformation : null, &reportHandle);
            phReportHandle = reportHandle;
            return result;
        }
    }
}
