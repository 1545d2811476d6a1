/*
 * Marks a class or struct, at most once and without inheritance, with a field name that defaults
 * to "_d", the field that DocumentSelector adds its subscriptions to.
 */
using System;


namespace Cydevex.SourceGenerators.Disposable
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
    internal sealed class DisposableAttribute : Attribute
    {
        public DisposableAttribute(string fieldName = "_d")
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }
    }
}
