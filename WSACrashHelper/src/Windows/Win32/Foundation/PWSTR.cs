/*
 * Wraps a pointer to a writable, null-terminated UTF-16 string. Unlike PCWSTR, it converts
 * implicitly back to char* and exposes a writable Span.
 */
using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>
/// Pointer to a Unicode (UTF-16) null-terminated string.
/// </summary>
[DebuggerDisplay("{Value}")]
internal readonly unsafe struct PWSTR : IEquatable<PWSTR>
{
    internal readonly char* Value;

    internal PWSTR(char* value) => Value = value;

    public static implicit operator char*(PWSTR value) => value.Value;

    public static implicit operator PWSTR(char* value) => new PWSTR(value);

    /// <summary>
    /// These operators and Equals compare addresses, so equal text stored at two addresses compares
    /// unequal.
    /// </summary>
    public static bool operator ==(PWSTR left, PWSTR right) => left.Value == right.Value;

    public static bool operator !=(PWSTR left, PWSTR right) => !(left == right);

    /// <summary>
    /// Scans to the terminating null on every call. A null pointer gives 0, and a length beyond
    /// int.MaxValue throws.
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

    public bool Equals(PWSTR other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is PWSTR other && Equals(other);

    public override int GetHashCode() => unchecked((int)Value);

    public override string? ToString() => Value is null ? default : new string(Value);

    internal Span<char> AsSpan() => Value is null ? default : new Span<char>(Value, Length);
}
