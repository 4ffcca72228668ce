/*
 * Declares the one WER consent value this program uses.
 */
namespace Windows.Win32.System.ErrorReporting;

internal enum WER_CONSENT
{
    WerConsentNotAsked = 1,
}
