// Stand-in for Xamarin.iOS's binding attributes in Foundation: Register (the native class a managed type binds),
// Export (the selector of a member) and BaseType (the native base class of a binding-generator declaration).
using System;

using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name, bool isWrapper)
        {
            Name = name;
            IsWrapper = isWrapper;
        }

        public string Name { get; }

        public bool IsWrapper { get; }
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public ExportAttribute(string selector, ArgumentSemantic semantic)
        {
            Selector = selector;
            ArgumentSemantic = semantic;
        }

        public string Selector { get; }

        public ArgumentSemantic ArgumentSemantic { get; }
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BaseTypeAttribute : Attribute
    {
        public BaseTypeAttribute(Type t)
        {
            BaseType = t;
        }

        public Type BaseType { get; }
    }
}
