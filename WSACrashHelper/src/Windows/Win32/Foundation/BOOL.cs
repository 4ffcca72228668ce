/*
 * Wraps the 32-bit Win32 BOOL so native signatures can return it and C# can read it as bool.
 */
using System.Runtime.CompilerServices;

namespace Windows.Win32.Foundation;

/// <summary>
/// Simple BOOL struct.
/// </summary>
internal readonly struct BOOL
{
    private readonly int value;

    internal BOOL(bool value) => this.value = Unsafe.As<bool, sbyte>(ref value);

    internal BOOL(int value) => this.value = value;

    internal int Value => value;

    public static implicit operator bool(BOOL value)
    {
        // The checked narrowing throws OverflowException for stored values outside -128 to 127,
        // such as 256.
        sbyte sByte = checked((sbyte)value.value);
        return Unsafe.As<sbyte, bool>(ref sByte);
    }

    public static implicit operator BOOL(bool value) => new BOOL(value);

    public static explicit operator BOOL(int value) => new BOOL(value);
}
