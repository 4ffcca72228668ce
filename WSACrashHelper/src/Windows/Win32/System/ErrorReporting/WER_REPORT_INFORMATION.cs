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
    /// Copies the text into a buffer of the given size; a longer text is cut so that the null still
    /// fits.
    /// </summary>
    private static void CopyText(string text, char* buffer, int size) =>
        text.AsSpan(0, Math.Min(text.Length, size - 1)).CopyTo(new Span<char>(buffer, size - 1));

    internal struct Text128
    {
        private fixed char value[128];

        public static implicit operator Text128(string text)
        {
            Text128 result = default;
            CopyText(text, result.value, 128);
            return result;
        }
    }

    internal struct Text512
    {
        private fixed char value[512];

        public static implicit operator Text512(string text)
        {
            Text512 result = default;
            CopyText(text, result.value, 512);
            return result;
        }
    }
}
