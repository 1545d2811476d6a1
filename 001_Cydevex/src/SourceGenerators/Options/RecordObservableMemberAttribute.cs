/*
 * Marks a class or struct, at most once and without inheritance, with a record type and three
 * settings. These are the property that holds the record, "CurrentValue" by default, a prefix for
 * generated member names, "Internal" by default, and whether to generate the record property,
 * false by default.
 */
using System;


namespace Cydevex.SourceGenerators.Options
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
    internal sealed class RecordObservableMemberAttribute : Attribute
    {
        public RecordObservableMemberAttribute(Type recordType, string recordProperty="CurrentValue", string generateMemberPrefix = "Internal", bool generateRecordProperty = false )
        {
            RecordType = recordType;
            RecordProperty = recordProperty;
            GenerateMemberPrefix = generateMemberPrefix;
            GenerateRecordProperty = generateRecordProperty;
        }

        /// <summary>
        /// Required and has no default, unlike the other three settings.
        /// </summary>
        public Type RecordType { get; }
         
        public string RecordProperty { get; }
        public string GenerateMemberPrefix { get; }
        public bool GenerateRecordProperty { get; }
    }
}
