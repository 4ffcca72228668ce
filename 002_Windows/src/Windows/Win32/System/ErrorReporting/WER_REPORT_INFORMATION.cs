using System;
using Windows.Win32.Foundation;

namespace Windows.Win32.System.ErrorReporting;

/// <summary>
/// Describes a report to WerReportCreate. The text fields are UTF-16 buffers held inline, as Win32
/// lays them out; dwSize must be the size of this struct.
/// </summary>
internal unsafe struct WER_REPORT_INFORMATION
{
    internal uint dwSize;
    internal HANDLE hProcess;
    internal fixed char wzConsentKey[64];
    internal Text128 wzFriendlyEventName;
    internal Text128 wzApplicationName;
    internal fixed char wzApplicationPath[260];
    internal Text512 wzDescription;
    internal HWND hwndParent;

    /// <summary>
    /// 128 inline chars. A string longer than 127 chars is cut so that the null still fits.
    /// </summary>
    internal struct Text128
    {
        private fixed char value[128];

        public static implicit operator Text128(string text)
        {
            Text128 result = default;
            text.AsSpan(0, Math.Min(text.Length, 127)).CopyTo(new Span<char>(result.value, 127));
            return result;
        }
    }

    /// <summary>
    /// 512 inline chars. A string longer than 511 chars is cut so that the null still fits.
    /// </summary>
    internal struct Text512
    {
        private fixed char value[512];

        public static implicit operator Text512(string text)
        {
            Text512 result = default;
            text.AsSpan(0, Math.Min(text.Length, 511)).CopyTo(new Span<char>(result.value, 511));
            return result;
        }
    }
}
