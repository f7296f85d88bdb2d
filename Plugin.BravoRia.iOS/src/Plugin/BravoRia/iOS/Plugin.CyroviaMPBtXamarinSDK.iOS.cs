/*
 * Defines the integer-backed enums and a font-attribute struct used by the printer binding for
 * result codes, interface kinds, transaction mode, status bits and text formatting. Their numeric
 * values follow the native declarations they are named after.
 */
using System;

namespace Plugin.BravoRia.iOS
{
	// @enum __MPOS_RESULTS_
	/// <summary>Mpos results.</summary>
	public enum __MPOS_RESULTS_ : int
	{
		/// <summary>
		/// Both 0 and 1 mean success, with 1 reported when the device is already open; failures
		/// start at 1000, and 61440 is the generic failure.
		/// </summary>
		MPOS_SUCCESS = 0,
		MPOS_SUCCESS_ALREADY_OPEN = 1,
		MPOS_FAIL_INVALID_INTERFACE = 1000,
		MPOS_FAIL_NO_OPEN = 1001,
		MPOS_FAIL_NOT_SUPPORT = 1002,
		MPOS_FAIL_INVALID_PARAMETER = 1003,
		MPOS_FAIL_NO_RESPONSE = 1004,
		MPOS_FAIL_NO_DEVICE = 1005,
		MPOS_FAIL_NO_FILE = 1006,
		MPOS_FAIL_BUSY = 1007,
		MPOS_FAIL = 61440
	}

	// @enum __MPOS_INTERACE_TYPE_
	/// <summary>Mpos interface type.</summary>
	public enum __MPOS_INTERACE_TYPE_ : int
	{
		MPOS_INTERFACE_WIFI = 1,
		MPOS_INTERFACE_ETHERNET = 2,
		MPOS_INTERFACE_BLUETOOTH = 4
	}

	// @enum __MPOS_TRANSACTION
	/// <summary>Mpos transaction.</summary>
	public enum __MPOS_TRANSACTION : int
	{
		MPOS_TRANSACTION_OUT = 0,
		/// <summary>
		/// Takes the implicit value 1, following OUT at 0.
		/// </summary>
		MPOS_TRANSACTION_IN
	}

	// @enum MPOS_PRINTER_STATUS
	/// <summary>Mpos printer status.</summary>
	public enum MPOS_PRINTER_STATUS : int
	{
		MPOS_STATUS_NORMAL = 0,
		/// <summary>
		/// Each status is a single bit, so test one with a bitwise AND, for example (status &amp;
		/// MPOS_STATUS_PRINTER_PAPEREMPTY) != 0; NORMAL, being 0, matches no bit.
		/// </summary>
		MPOS_STATUS_PRINTER_COVEROPEN = 1 << 0,
		MPOS_STATUS_PRINTER_PAPEREMPTY = 1 << 1,
		MPOS_STATUS_PRINTER_PAPER_NEAREND = 1 << 2,
		MPOS_STATUS_PRINTER_ERROR = 1 << 3,
		MPOS_STATUS_BATT_HIGH = 1 << 4,
		MPOS_STATUS_BATT_MID = 1 << 5,
		MPOS_STATUS_BATT_LOW = 1 << 6
	}

	// @enum __MPOS_COMMAND_MODE
	/// <summary>Mpos command mode.</summary>
	public enum __MPOS_COMMAND_MODE : int
	{
		MPOS_COMMAND_MODE_DEFAULT = 0,
		MPOS_COMMAND_MODE_BYPASS = 1			
	}

	// @enum __MPOS_FONT_UNDERLINE
	/// <summary>Mpos font underline.</summary>
	public enum __MPOS_FONT_UNDERLINE : int
	{
		MPOS_FONT_UNDERLINE_NONE = 0,
		MPOS_FONT_UNDERLINE_1,
		MPOS_FONT_UNDERLINE_2		
	}

	// @enum __MPOS_FONT_TYPE
	/// <summary>Mpos font type.</summary>
	public enum __MPOS_FONT_TYPE : int
	{
		MPOS_FONT_TYPE_A = 0,
		MPOS_FONT_TYPE_B,
		MPOS_FONT_TYPE_C
	}

	// @enum __MPOS_ALIGNMENT
	/// <summary>Mpos alignment.</summary>
	public enum __MPOS_ALIGNMENT : int
	{
		MPOS_ALIGNMENT_DEFAULT = -1,
		/// <summary>
		/// Because DEFAULT is -1, LEFT, CENTER and RIGHT implicitly become 0, 1 and 2.
		/// </summary>
		MPOS_ALIGNMENT_LEFT,
		MPOS_ALIGNMENT_CENTER,
		MPOS_ALIGNMENT_RIGHT
	}

	// @struct __MPOS_FONT_ATTRIBUTES
	/// <summary>Mpos font attributes.</summary>
	public struct __MPOS_FONT_ATTRIBUTES
	{
		public __MPOS_FONT_TYPE _fontType;
		public nint _fontSize;
		public bool _bold;
		public bool _reverse;
		public __MPOS_FONT_UNDERLINE _underLine;
		public __MPOS_ALIGNMENT _alignment;
		public nint _textEncoding;
		public nint _printerCodePage;
	}
}
