/*
 * Declares an attribute used at most once on a class or struct, not inherited, that stores a field
 * name and an unmanaged-resource flag.
 */
using System;

namespace Cydevex.SourceGenerators.Disposable;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
internal sealed class DisposableAttribute : Attribute
{
    /// <summary>
    /// With no arguments the stored values are "_d" and false.
    /// </summary>
    public DisposableAttribute(string fieldName = "_d", bool hasUnmanagedResource = false)
    {
        FieldName = fieldName;
        HasUnmanagedResource = hasUnmanagedResource;
    }

    public string FieldName { get; }

    public bool HasUnmanagedResource { get; }
}
