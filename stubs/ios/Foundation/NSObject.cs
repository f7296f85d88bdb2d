// Stand-in for Xamarin.iOS's Foundation.NSObject and NSObjectFlag: the managed peer of a native Objective-C
// object. It allocates the native object of the bound class in the Objective-C runtime stand-in
// (class_createInstance), holds its handle and gives bindings the structure of a super send.
using System;
using System.Runtime.InteropServices;

using ObjCRuntime;

namespace Foundation
{
    /// <summary>
    /// Passed to a constructor to allocate the native object without sending init; the binding sends init itself.
    /// </summary>
    public sealed class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty;

        NSObjectFlag()
        {
        }
    }

    public class NSObject
    {
        IntPtr handle;
        IntPtr superHandle;

        protected NSObject(NSObjectFlag x)
        {
            LibObjC.RegisterResolver(GetType());
            handle = LibObjC.class_createInstance(ClassHandle, 0);
        }

        public NSObject(IntPtr handle)
        {
            LibObjC.RegisterResolver(GetType());
            this.handle = handle;
        }

        public IntPtr Handle
        {
            get { return handle; }
        }

        public virtual IntPtr ClassHandle
        {
            get { return Class.GetHandle("NSObject"); }
        }

        /// <summary>
        /// True when the object is of the bound class itself; false for a managed subclass, whose sends go
        /// through SuperHandle.
        /// </summary>
        protected bool IsDirectBinding { get; set; }

        /// <summary>
        /// The objc_super structure (receiver, class) for objc_msgSendSuper.
        /// </summary>
        protected IntPtr SuperHandle
        {
            get
            {
                if (superHandle == IntPtr.Zero)
                {
                    superHandle = Marshal.AllocHGlobal(2 * IntPtr.Size);
                    Marshal.WriteIntPtr(superHandle, 0, handle);
                    Marshal.WriteIntPtr(superHandle, IntPtr.Size, ClassHandle);
                }
                return superHandle;
            }
        }

        /// <summary>
        /// Takes the handle that init returned; a nil handle means the native object could not be made.
        /// </summary>
        protected void InitializeHandle(IntPtr handle, string initSelector)
        {
            if (handle == IntPtr.Zero)
            {
                throw new Exception("Could not initialize an instance of the type '" + GetType().FullName + "': the native '" + initSelector + "' method returned nil.");
            }
            this.handle = handle;
        }
    }
}
