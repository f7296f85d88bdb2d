using System;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace Plugin.BravoRia.iOS
{
	// @interface MPOSControllerPrinter : MPOSControllerDevices
	[BaseType (typeof(MPOSControllerDevices))]
	interface MPOSControllerPrinter
	{
		// -(__MPOS_RESULTS_)print1DBarcode:(NSString *)data symbology:(NSInteger)symbology height:(NSInteger)height barWidth:(NSInteger)barWidth alignment:(NSInteger)alignment textPosition:(NSInteger)textPosition;
		[Export ("print1DBarcode:symbology:height:barWidth:alignment:textPosition:")]
		__MPOS_RESULTS_ Print1DBarcode (string data, nint symbology, nint height, nint barWidth, nint alignment, nint textPosition);

		// -(__MPOS_RESULTS_)printBitmapWithPath:(NSString *)path width:(NSInteger)width level:(NSInteger)level;
		[Export ("printBitmapWithPath:width:level:")]
		__MPOS_RESULTS_ PrintBitmapWithPath (string path, nint width, nint level);

		// -(__MPOS_RESULTS_)printBitmapWithUIImage:(UIImage *)uiImage width:(NSInteger)width level:(NSInteger)level;
		[Export ("printBitmapWithUIImage:width:level:")]
		__MPOS_RESULTS_ PrintBitmapWithUIImage (UIImage uiImage, nint width, nint level);

		// -(__MPOS_RESULTS_)printPDF417:(NSString *)data symbol:(NSInteger)symbol alignment:(NSInteger)alignment columnNumber:(NSInteger)columnNumber rowNumber:(NSInteger)rowNumber moduleWidth:(NSInteger)moduleWidth moduleHeight:(NSInteger)moduleHeight eccLevel:(NSInteger)eccLevel;
		[Export ("printPDF417:symbol:alignment:columnNumber:rowNumber:moduleWidth:moduleHeight:eccLevel:")]
		__MPOS_RESULTS_ PrintPDF417 (string data, nint symbol, nint alignment, nint columnNumber, nint rowNumber, nint moduleWidth, nint moduleHeight, nint eccLevel);

		// -(__MPOS_RESULTS_)printPDFWithPath:(NSString *)path startPage:(NSInteger)startPage endPage:(NSInteger)endPage width:(NSInteger)width level:(NSInteger)level;
		[Export ("printPDFWithPath:startPage:endPage:width:level:")]
		__MPOS_RESULTS_ PrintPDFWithPath (string path, nint startPage, nint endPage, nint width, nint level);

		// -(__MPOS_RESULTS_)printQRCode:(NSString *)data model:(NSInteger)model alignment:(NSInteger)alignment moduleSize:(NSInteger)moduleSize eccLevel:(NSInteger)eccLevel;
		[Export ("printQRCode:model:alignment:moduleSize:eccLevel:")]
		__MPOS_RESULTS_ PrintQRCode (string data, nint model, nint alignment, nint moduleSize, nint eccLevel);

		// -(__MPOS_RESULTS_)printText:(NSString *)strText attribute:(FontAttribute *)attribute;
		[Export ("printText:attribute:")]
		__MPOS_RESULTS_ PrintText (string strText, FontAttribute attribute);

		// -(__MPOS_RESULTS_)printText:(NSString *)strText;
		[Export ("printText:")]
		__MPOS_RESULTS_ PrintText (string strText);

		// -(__MPOS_RESULTS_)setPagemode:(NSInteger)mode;
		[Export ("setPagemode:")]
		__MPOS_RESULTS_ SetPagemode (nint mode);

		// -(__MPOS_RESULTS_)setPagemodeDirection:(NSInteger)direction;
		[Export ("setPagemodeDirection:")]
		__MPOS_RESULTS_ SetPagemodeDirection (nint direction);

		// -(__MPOS_RESULTS_)setPagemodePosition:(NSInteger)x y:(NSInteger)y;
		[Export ("setPagemodePosition:y:")]
		__MPOS_RESULTS_ SetPagemodePosition (nint x, nint y);

		// -(__MPOS_RESULTS_)setPagemodePrintArea:(NSInteger)x y:(NSInteger)y width:(NSInteger)width height:(NSInteger)height;
		[Export ("setPagemodePrintArea:y:width:height:")]
		__MPOS_RESULTS_ SetPagemodePrintArea (nint x, nint y, nint width, nint height);

		// -(__MPOS_RESULTS_)setTextEncoding:(NSInteger)textEncoding;
		[Export ("setTextEncoding:")]
		__MPOS_RESULTS_ SetTextEncoding (nint textEncoding);

		// -(__MPOS_RESULTS_)setTransaction:(__MPOS_TRANSACTION)mode;
		[Export ("setTransaction:")]
		__MPOS_RESULTS_ SetTransaction (__MPOS_TRANSACTION mode);

		// -(MPOS_PRINTER_STATUS)checkBattStatus;
		[Export ("checkBattStatus")]
		MPOS_PRINTER_STATUS checkBattStatus ();

		// -(MPOS_PRINTER_STATUS)checkPrinterStatus;
		[Export ("checkPrinterStatus")]
		MPOS_PRINTER_STATUS checkPrinterStatus ();

		// @property (copy, nonatomic, readonly, getter = PrinterModelName) NSString * PrinterModelName;
		[Export ("PrinterModelName")]
		string PrinterModelName { get; }

		// -(__MPOS_RESULTS_)directIO:(NSData *)data;
		[Export ("directIO:")]
		__MPOS_RESULTS_ DirectIO (NSData data);
	}
}
