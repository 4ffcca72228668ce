/*
 * Declares the one WER file type value this program uses.
 */
namespace Windows.Win32.System.ErrorReporting;

internal enum WER_FILE_TYPE
{
    WerFileTypeOther = 5,
}
