/*
 * Declares an attribute used at most once on a class or struct, not inherited, that stores a type,
 * a property name, a prefix for generated members and a flag for generating a record property.
 */
using System;

namespace Cydevex.SourceGenerators.Options;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
internal sealed class RecordObservableMemberAttribute : Attribute
{
    
    /// <summary>
    /// Only recordType must be supplied; the other three default to "CurrentValue", "Internal" and
    /// false.
    /// </summary>
    public RecordObservableMemberAttribute(
        Type recordType,
        string recordProperty = "CurrentValue",
        string generateMemberPrefix = "Internal",
        bool generateRecordProperty = false)
    {
        RecordType = recordType;
        RecordProperty = recordProperty;
        GenerateMemberPrefix = generateMemberPrefix;
        GenerateRecordProperty = generateRecordProperty;
    }

    public Type RecordType { get; }

    public string RecordProperty { get; }
    public string GenerateMemberPrefix { get; }
    public bool GenerateRecordProperty { get; }
}
