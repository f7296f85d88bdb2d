// Stand-in for Xamarin.iOS's UIKit.UIImage: named as a parameter type by the ApiDefinition declarations.
using System;

using Foundation;

namespace UIKit
{
    public class UIImage : NSObject
    {
        public UIImage(IntPtr handle) : base(handle)
        {
        }
    }
}
