/*
 * Wraps a pointer to a read-only, null-terminated UTF-16 string for passing to native APIs. It
 * neither owns nor pins the memory it points at.
 */
using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>
/// Pointer to a <see langword="const" /> Unicode (UTF-16) null-terminated string.
/// </summary>
[DebuggerDisplay("{DebuggerDisplay}")]
internal readonly unsafe struct PCWSTR : IEquatable<PCWSTR>
{
    internal readonly char* Value;

    internal PCWSTR(char* value) => Value = value;

    public static explicit operator char*(PCWSTR value) => value.Value;

    public static implicit operator PCWSTR(char* value) => new(value);

    public static implicit operator PCWSTR(PWSTR value) => new(value.Value);

    /// <summary>
    /// Counts characters up to the terminating null on every call. A null pointer gives 0, and a
    /// length beyond int.MaxValue throws.
    /// </summary>
    internal int Length
    {
        get
        {
            char* p = Value;

            if (p is not null)
            {
                while (*p != (char)0)
                    ++p;
            }

            return checked((int)(p - Value));
        }
    }

    /// <summary>
    /// Equality and the hash code use the pointer address, not the string contents.
    /// </summary>
    public bool Equals(PCWSTR other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is PCWSTR other && Equals(other);

    public override int GetHashCode() => unchecked((int)Value);

    public override string? ToString() => Value is null ? default : new string(Value);

    internal ReadOnlySpan<char> AsSpan() => Value is null ? default : new ReadOnlySpan<char>(Value, Length);

    private string DebuggerDisplay => ToString();
}
