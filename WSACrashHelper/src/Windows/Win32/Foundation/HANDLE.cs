namespace Windows.Win32.Foundation;

/// <summary>
/// A handle to a kernel object, such as a process or a file.
/// </summary>
internal readonly struct HANDLE
{
    private readonly nint value;

    internal HANDLE(nint value) => this.value = value;

    public static explicit operator HANDLE(nint value) => new HANDLE(value);
}
