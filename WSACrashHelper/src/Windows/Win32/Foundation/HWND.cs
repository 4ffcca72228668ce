namespace Windows.Win32.Foundation;

/// <summary>
/// A handle to a window.
/// </summary>
internal readonly struct HWND
{
    private readonly nint value;

    internal HWND(nint value) => this.value = value;

    public static explicit operator HWND(nint value) => new HWND(value);
}
