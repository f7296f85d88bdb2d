// Stand-in for Xamarin.iOS's ObjCRuntime.Class: the handle of a native Objective-C class, looked up by name in
// the Objective-C runtime stand-in (objc_getClass).
using System;

namespace ObjCRuntime
{
    public static class Class
    {
        public static IntPtr GetHandle(string name)
        {
            return LibObjC.objc_getClass(name);
        }
    }
}
