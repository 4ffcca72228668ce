/*
 * Declares the one WER submit result value this program uses.
 */
namespace Windows.Win32.System.ErrorReporting;

internal enum WER_SUBMIT_RESULT
{
    WerReportQueued = 1,
}
