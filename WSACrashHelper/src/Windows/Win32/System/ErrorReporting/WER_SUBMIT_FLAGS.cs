/*
 * Declares the two WER submit flags this program uses, combinable as bits.
 */
using System;

namespace Windows.Win32.System.ErrorReporting;

[Flags]
internal enum WER_SUBMIT_FLAGS : uint
{
    WER_SUBMIT_QUEUE = 4,
    WER_SUBMIT_BYPASS_DATA_THROTTLING = 0x800,
}
