/*
 * Extension forms of the string null checks; NotNullWhen tells the compiler that a false result
 * means non-null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Cydevex.Extensions.Text;

public static class StringExtensions
{
    public static bool IsNullOrEmpty([NotNullWhen(false)] this string? value) => string.IsNullOrEmpty(value);

    public static bool IsNullOrWhiteSpace([NotNullWhen(false)] this string? value) => string.IsNullOrWhiteSpace(value);
}
