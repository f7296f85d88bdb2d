// Stand-in for Xamarin.iOS's ObjCRuntime.BindingImplAttribute and BindingImplOptions: marks code that the binding
// generator wrote, for the linker of the iOS build. Nothing here reads it.
using System;

namespace ObjCRuntime
{
    [Flags]
    public enum BindingImplOptions
    {
        GeneratedCode = 1,
        Optimizable = 2,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class BindingImplAttribute : Attribute
    {
        public BindingImplAttribute(BindingImplOptions options)
        {
            Options = options;
        }

        public BindingImplOptions Options { get; }
    }
}
