// Stand-in for Xamarin.iOS's ObjCRuntime.Selector: the handle of a selector name, registered in the
// Objective-C runtime stand-in (sel_registerName).
using System;

namespace ObjCRuntime
{
    public static class Selector
    {
        public static IntPtr GetHandle(string name)
        {
            return LibObjC.sel_registerName(name);
        }
    }
}
