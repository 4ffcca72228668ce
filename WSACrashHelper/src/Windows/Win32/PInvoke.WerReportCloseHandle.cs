/*
 * Declares WerReportCloseHandle, which releases a handle obtained from WerReportCreate and returns
 * an HRESULT.
 */
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32;

internal static partial class PInvoke
{
    [DllImport("wer", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    internal static extern HRESULT WerReportCloseHandle(nint hReportHandle);
}
