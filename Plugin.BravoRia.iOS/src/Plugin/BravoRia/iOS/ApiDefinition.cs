using System;
using ObjCRuntime;
using Foundation;
using UIKit;

namespace Plugin.BravoRia.iOS
{
	// @interface BGATELookup : NSObject
	[BaseType (typeof(NSObject))]
	interface BGATELookup
	{
		// -(NSArray *)getBluetoothDevicesList;
		[Export ("getBluetoothDevicesList")]
		NSArray GetBluetoothDevicesList ();

		// -(NSArray *)getEthernetDevicesList;
		[Export ("getEthernetDevicesList")]
		NSArray GetEthernetDevicesList ();

		// -(NSArray *)getWifiDevicesList;
		[Export ("getWifiDevicesList")]
		NSArray GetWifiDevicesList ();

		// -(instancetype)initWithTimeout:(float)timeout withRetryCount:(float)retry;
		[Export ("initWithTimeout:withRetryCount:")]
		IntPtr Constructor (float timeout, float retry);

		// -(MPOS_RESULTS)refreshBluetoothDevicesList;
		[Export ("refreshBluetoothDevicesList")]
		__MPOS_RESULTS_ RefreshBluetoothDevicesList ();

		// -(MPOS_RESULTS)refreshEthernetDevicesList;
		[Export ("refreshEthernetDevicesList")]
		__MPOS_RESULTS_ RefreshEthernetDevicesList ();

		// -(MPOS_RESULTS)refreshWifiDevicesList;
		[Export ("refreshWifiDevicesList")]
		__MPOS_RESULTS_ RefreshWifiDevicesList ();

		// -(NSInteger)testInteger;
		[Export ("testInteger")]
        nint TestInteger ();
    }

	// @interface FontAttribute : NSObject
	[BaseType (typeof(NSObject))]
	interface FontAttribute
	{
		// @property (assign, nonatomic) MPOS_ALIGNMENT alignment;
		[Export ("alignment", ArgumentSemantic.Assign)]
		__MPOS_ALIGNMENT alignment { get; set; }

		// @property (assign, nonatomic) BOOL bold;
		[Export ("bold", ArgumentSemantic.Assign)]
        bool bold { get; set; }

		// @property (assign, nonatomic) NSInteger fontSize;
		[Export ("fontSize", ArgumentSemantic.Assign)]
        nint fontSize { get; set; }

		// @property (assign, nonatomic) MPOS_FONT_TYPE fontType;
		[Export ("fontType", ArgumentSemantic.Assign)]
		__MPOS_FONT_TYPE fontType { get; set; }

		// @property (assign, nonatomic) NSInteger printerCodePage;
		[Export ("printerCodePage", ArgumentSemantic.Assign)]
        nint printerCodePage { get; set; }

		// @property (assign, nonatomic) BOOL reversed;
		[Export ("reversed", ArgumentSemantic.Assign)]
        bool reversed { get; set; }

		// @property (assign, nonatomic) MPOS_FONT_UNDERLINE underLine;
		[Export ("underLine", ArgumentSemantic.Assign)]
		__MPOS_FONT_UNDERLINE underLine { get; set; }
	}

	// @interface MPOSControllerDevices : NSObject
	[BaseType (typeof(NSObject))]
	interface MPOSControllerDevices
	{
		// -(MPOS_RESULTS)closeService;
		[Export ("closeService")]
		__MPOS_RESULTS_ CloseService ();

		// -(MPOS_RESULTS)openService;
		[Export ("openService")]
		__MPOS_RESULTS_ OpenService ();

		// -(MPOS_RESULTS)selectCommandMode:(MPOS_COMMAND_MODE)commandMode;
		[Export ("selectCommandMode:")]
		__MPOS_RESULTS_ SelectCommandMode (__MPOS_COMMAND_MODE commandMode);

		// -(MPOS_RESULTS)selectInterface:(MPOS_INTERACE_TYPE)interfaceType address:(NSString *)address;
		[Export ("selectInterface:address:")]
		__MPOS_RESULTS_ SelectInterface (__MPOS_INTERACE_TYPE_ interfaceType, string address);
	}
}
