// Stand-in for Xamarin.iOS's Foundation.NSString native helpers: on the Objective-C runtime stand-in an NSString
// handle is a plain UTF-8 C string, made and freed here with .NET's Marshal.
using System;
using System.Runtime.InteropServices;

namespace Foundation
{
    public class NSString : NSObject
    {
        public NSString(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// The string of a native NSString; nil gives null.
        /// </summary>
        public static string FromHandle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            return Marshal.PtrToStringUTF8(handle);
        }

        /// <summary>
        /// A new native NSString that the caller frees with ReleaseNative; null gives nil.
        /// </summary>
        public static IntPtr CreateNative(string str)
        {
            if (str == null)
            {
                return IntPtr.Zero;
            }
            return Marshal.StringToCoTaskMemUTF8(str);
        }

        public static void ReleaseNative(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(handle);
            }
        }
    }
}
