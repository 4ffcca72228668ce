/*
 * Declares the one WER report type value this program uses.
 */
namespace Windows.Win32.System.ErrorReporting;

internal enum WER_REPORT_TYPE
{
    WerReportCritical = 1,
}
