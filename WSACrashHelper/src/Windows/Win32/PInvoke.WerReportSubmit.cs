/*
 * Declares WerReportSubmit from wer.dll. The result pointer is optional, and NativeMethods passes
 * the address of a local WER_SUBMIT_RESULT.
 */
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.System.ErrorReporting;

namespace Windows.Win32;

internal static partial class PInvoke
{
    [DllImport("wer", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    internal static unsafe extern HRESULT WerReportSubmit(
        nint hReportHandle,
        WER_CONSENT consent,
        WER_SUBMIT_FLAGS dwFlags,
        [Optional] WER_SUBMIT_RESULT* pSubmitResult);
}
