// Stand-in for Xamarin.iOS's Foundation.NSData: named as a parameter type by the ApiDefinition declarations.
using System;

namespace Foundation
{
    public class NSData : NSObject
    {
        public NSData(IntPtr handle) : base(handle)
        {
        }
    }
}
