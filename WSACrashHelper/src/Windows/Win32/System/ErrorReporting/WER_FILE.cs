/*
 * Declares the one WER file flag value this program uses.
 */
using System;

namespace Windows.Win32.System.ErrorReporting;

[Flags]
internal enum WER_FILE : uint
{
    WER_FILE_ANONYMOUS_DATA = 2,
}
