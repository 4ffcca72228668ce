namespace Windows.Win32.Foundation;

/// <summary>
/// A COM status code; negative values are failures.
/// </summary>
internal readonly struct HRESULT
{
    private readonly int value;

    public static implicit operator int(HRESULT value) => value.value;
}
