// Stand-in for the loading of the Objective-C runtime /usr/lib/libobjc.dylib that the iOS host does: every
// P/Invoke to that path, from this assembly and from each binding assembly with NSObject subclasses, goes to
// the native stand-in libobjc-standin.so (native/objc-standin.c, built by the build next to the assemblies).
// Also holds the runtime functions that Class, Selector and NSObject call.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Foundation;

namespace ObjCRuntime
{
    static class LibObjC
    {
        internal const string Path = "/usr/lib/libobjc.dylib";
        const string StandInFile = "libobjc-standin.so";

        static readonly HashSet<Assembly> registered = new HashSet<Assembly>();
        static IntPtr library;

        [ModuleInitializer]
        internal static void Initialize()
        {
            Register(typeof(LibObjC).Assembly);
        }

        /// <summary>
        /// Registers the resolver for the assemblies of a type and of its bases up to NSObject, before the
        /// type's binding code sends its first message.
        /// </summary>
        internal static void RegisterResolver(Type type)
        {
            for (Type t = type; t != null && t != typeof(NSObject); t = t.BaseType)
            {
                Register(t.Assembly);
            }
        }

        static void Register(Assembly assembly)
        {
            lock (registered)
            {
                if (registered.Add(assembly))
                {
                    NativeLibrary.SetDllImportResolver(assembly, Resolve);
                }
            }
        }

        static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (libraryName != Path)
            {
                return IntPtr.Zero;
            }
            lock (registered)
            {
                if (library == IntPtr.Zero)
                {
                    library = NativeLibrary.Load(StandInFile, typeof(LibObjC).Assembly, DllImportSearchPath.AssemblyDirectory);
                }
                return library;
            }
        }

        [DllImport(Path)]
        internal static extern IntPtr objc_getClass(string name);

        [DllImport(Path)]
        internal static extern IntPtr sel_registerName(string name);

        [DllImport(Path)]
        internal static extern IntPtr class_createInstance(IntPtr cls, nuint extraBytes);
    }
}
