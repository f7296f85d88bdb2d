// Stand-in for Xamarin.iOS's Foundation.NSArray: named as a result type by the ApiDefinition declarations.
using System;

namespace Foundation
{
    public class NSArray : NSObject
    {
        public NSArray(IntPtr handle) : base(handle)
        {
        }
    }
}
