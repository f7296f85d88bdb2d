/*
 * Enumerations give the numbers that the receipt and label commands carry: device kind, link kind,
 * command mode, code pages, character sets, and the options of text, barcodes, blocks and images.
 * Several types give more than one name to one value, and those names are equal in every
 * comparison. Label options that the printer reads as letters hold that letter's character code,
 * while the others are small integers. drawBlock and the MaxiCode, PDF417 and QR methods test an
 * int argument against Enum.GetValues of the matching type, so the members listed here are exactly
 * the values they accept.
 */
namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Each value has two names; either name compares equal, and ToString on an aliased value may
    /// return either one, so compare by value, not by name.
    /// </summary>
    public enum MPosDeviceType
    {
        POS_PRINTER = 1,
        MPOSDEVICETYPE_PRINTER = POS_PRINTER,
        LABEL_PRINTER = 2,
        MPOSDEVICETYPE_LABEL_PRINTER = LABEL_PRINTER,
    }

    /// <summary>
    /// One enum for every name the files use for a link. The first three take the lookup's bit
    /// values; NETWORK is TCP, SERIAL is Bluetooth RFCOMM.
    /// </summary>
    public enum MPosInterfaceType
    {
        /// <summary>
        /// The values are distinct powers of two from 1 to 32, so a set of link kinds can be held
        /// as OR'd bits, with 0 meaning none.
        /// </summary>
        MPOSINTERFACE_NONE = 0,
        MPOS_IF_WLAN = 1,
        NETWORK = 2,
        MPOS_IF_ENET = NETWORK,
        LAN = NETWORK,
        SERIAL = 4,
        Bluetooth = SERIAL,
        MPOS_IF_BLUETOOTH = SERIAL,
        BLE = 8,
        USB = 16,
        LOCAL_DEVICE = 32,
    }

    /// <summary>
    /// The gateway mode, several devices behind one link, is the default; the bypass mode talks
    /// to one printer in its own commands.
    /// </summary>
    public enum MPosCommandMode
    {
        /// <summary>
        /// All five names below equal 0 and the next four equal 1, so a switch on this type can
        /// hold only one case for each of the two values.
        /// </summary>
        BGATE = 0,
        BGATE_COMMAND = BGATE,
        Normal = BGATE,
        ALWAYS_ONLINE = BGATE,
        MPOS_COMMAND_MODE_ESCPOS = BGATE,
        BYPASS = 1,
        ESCPOS_COMMAND = BYPASS,
        EpsonCompatibility = BYPASS,
        BROADCAST = BYPASS,
    }

    /// <summary>
    /// Code pages that are .NET code pages take that number; the printer's own tables take
    /// numbers no .NET code page uses.
    /// </summary>
    public enum MPosCodePage
    {
        /// <summary>
        /// Some numbers appear twice: 932 under two names and 1252 under three, so these names are
        /// one value.
        /// </summary>
        MPOSCODEPAGE_437 = 437,
        MPOSCODEPAGE_737 = 737,
        MPOSCODEPAGE_775 = 775,
        MPOSCODEPAGE_850 = 850,
        MPOSCODEPAGE_852 = 852,
        MPOSCODEPAGE_855 = 855,
        MPOSCODEPAGE_857 = 857,
        MPOSCODEPAGE_858 = 858,
        MPOSCODEPAGE_860 = 860,
        MPOSCODEPAGE_862 = 862,
        MPOSCODEPAGE_863 = 863,
        MPOSCODEPAGE_864 = 864,
        MPOSCODEPAGE_865 = 865,
        MPOSCODEPAGE_866 = 866,
        MPOSCODEPAGE_874 = 874,
        MPOSCODEPAGE_928 = 928,
        MPOSCODEPAGE_932 = 932,
        MPOSCODEPAGE_1250 = 1250,
        MPOSCODEPAGE_1251 = 1251,
        MPOSCODEPAGE_1252 = 1252,
        MPOSCODEPAGE_1253 = 1253,
        MPOSCODEPAGE_1254 = 1254,
        MPOSCODEPAGE_1255 = 1255,
        MPOSCODEPAGE_1256 = 1256,
        MPOSCODEPAGE_1257 = 1257,
        MPOSCODEPAGE_1258 = 1258,
        MPOS_CODEPAGE_JAPAN_SHIFTJIS = 932,
        MPOS_CODEPAGE_CHINA_GB2312 = 936,
        MPOS_CODEPAGE_KOREA_KS5601 = 949,
        MPOS_CODEPAGE_CHINA_BIG5 = 950,
        MPOS_CODEPAGE_WINDOWS1252 = 1252,
        /// <summary>
        /// In getVietnamEncodingData, WCP864 encodes through code page 864 after Arabic shaping,
        /// DEVANAGARI through code page 57002, and any other value falls through to TCVN bytes.
        /// </summary>
        MPOSCODEPAGE_WCP1252 = 70001,
        MPOSCODEPAGE_WCP866 = 70002,
        MPOSCODEPAGE_WPC775 = 70003,
        MPOSCODEPAGE_WPC855 = 70004,
        MPOSCODEPAGE_WPC857 = 70005,
        MPOSCODEPAGE_WPC772 = 70006,
        MPOSCODEPAGE_WPC773 = 70007,
        MPOSCODEPAGE_WPC856 = 70008,
        MPOSCODEPAGE_WCP864 = 70009,
        MPOSCODEPAGE_DEVANAGARI = 70010,
        MPOSCODEPAGE_VIETNAMESE = 70011,
    }

    /// <summary>
    /// The first four numbers equal the MPosCodePage members with the same tables, so a cast
    /// between the two types keeps the number; 54936 has no MPosCodePage member.
    /// </summary>
    public enum MPosEastAsiaCodePage
    {
        MPOSCODEPAGE_SHIFT_JIS = 932,
        MPOSCODEPAGE_GB2312 = 936,
        MPOSCODEPAGE_KSC = 949,
        MPOSCODEPAGE_BIG5 = 950,
        MPOSCODEPAGE_GB18030 = 54936,
    }

    public enum MPosUnicodeCodePage
    {
        /// <summary>
        /// 1200 and 65001 are the .NET code page numbers for UTF-16 (little endian) and UTF-8.
        /// </summary>
        MPOSCODEPAGE_UTF16 = 1200,
        MPOSCODEPAGE_UTF8 = 65001,
    }

    /// <summary>
    /// International character sets, sent as the n of ESC R n.
    /// </summary>
    public enum MPosICS
    {
        USA = 0,
        FRANCE = 1,
        GERMANY = 2,
        UK = 3,
        DENMARK_I = 4,
        SWEDEN = 5,
        ITALY = 6,
        SPAIN_I = 7,
        JAPAN = 8,
        NORWAY = 9,
        DENMARK_II = 10,
        SPAIN_II = 11,
        LATIN_AMERICA = 12,
        KOREA = 13,
    }

    public enum MPosAlignment
    {
        /// <summary>
        /// Here CENTER is 1 and RIGHT is 2; MPosLabelAlignment has them the other way round, so
        /// casting one type to the other swaps centre and right.
        /// </summary>
        LEFT = 0,
        CENTER = 1,
        RIGHT = 2,
    }

    public enum MPosFontType
    {
        TYPE_A = 0,
        TYPE_B = 1,
        TYPE_C = 2,
    }

    public enum MPosFontUnderline
    {
        /// <summary>
        /// No member is 0, so the Underline of an MPosFontAttribute left unset holds 0, a value
        /// with no name here.
        /// </summary>
        NORMAL = 1,
        THICK = 2,
    }

    /// <summary>
    /// The barcode systems print1DBarcode accepts, as the m of GS k m.
    /// </summary>
    public enum MPos1dCodeType
    {
        /// <summary>
        /// The nine values form one run from 65 to 73, so a range check of 65..73 accepts exactly
        /// these.
        /// </summary>
        UPC_A = 65,
        UPC_E = 66,
        JAN13 = 67,
        JAN8 = 68,
        CODE39 = 69,
        ITF = 70,
        CODABAR = 71,
        CODE93 = 72,
        CODE128 = 73,
    }

    public enum MPosPageMode
    {
        MPOS_PAGEMODE_OUT = 0,
        MPOS_PAGEMODE_IN = 1,
    }

    /// <summary>
    /// The n of ESC T n.
    /// </summary>
    public enum MPosPageModeDirection
    {
        MPOS_DIRECTION_LEFT_TO_RIGHT = 0,
        MPOS_DIRECTION_BOTTOM_TO_TOP = 1,
        MPOS_DIRECTION_RIGHT_TO_LEFT = 2,
        MPOS_DIRECTION_TOP_TO_BOTTOM = 3,
    }

    public enum MPosTransactionMode
    {
        MPOS_TRANSACTION_OUT = 0,
        MPOS_TRANSACTION_IN = 1,
    }

    public enum MPosTransaction
    {
        /// <summary>
        /// Out and In take the same numbers as the members of MPosTransactionMode, so a cast
        /// between the two types keeps the meaning.
        /// </summary>
        Out = 0,
        In = 1,
    }

    public enum MPosLabelCodePage
    {
        /// <summary>
        /// The numbers match MPosCodePage, but 874, 932, 1256 and 1258 have no member here.
        /// </summary>
        CP437 = 437,
        CP737 = 737,
        CP775 = 775,
        CP850 = 850,
        CP852 = 852,
        CP855 = 855,
        CP857 = 857,
        CP858 = 858,
        CP860 = 860,
        CP862 = 862,
        CP863 = 863,
        CP864 = 864,
        CP865 = 865,
        CP866 = 866,
        CP928 = 928,
        CP1250 = 1250,
        CP1251 = 1251,
        CP1252 = 1252,
        CP1253 = 1253,
        CP1254 = 1254,
        CP1255 = 1255,
        CP1257 = 1257,
    }

    // The label enums that the commands carry as characters take the character's code.

    public enum MPosLabelMediaType
    {
        GAP = 'G',
        CONTINUOUS = 'C',
        BLACK_MARK = 'B',
    }

    public enum MPosLabelPrintingType
    {
        DIRECT_THERMAL = 'd',
        THERMAL_TRANSFER = 't',
    }

    public enum MPosLabelOrientation
    {
        TOP = 'T',
        BOTTOM = 'B',
    }

    public enum MPosLabelBlock
    {
        /// <summary>
        /// A member added here passes drawBlock's check, and it also needs a case in drawBlock's
        /// switch, which decides what follows the four coordinates.
        /// </summary>
        BLOCK_OLD_BOX = 'B',
        BLOCK_NEW_FILL_BOX = 'C',
        BLOCK_HORIZONTAL_LINE = 'D',
        BLOCK_VERTICAL_LINE = 'E',
        BLOCK_MAX = 'O',
        BLOCK_OLD_STRIKE_LINE = 'S',
    }

    public enum MPosLabelCodaBlockMode
    {
        STACK_MODE_A = 'A',
        STACK_MODE_E = 'E',
        STACK_MODE_F = 'F',
    }

    public enum MPosLabelVectorFont
    {
        /// <summary>
        /// Case matters: OCR_B is lower-case 'b' and CHINA_BIG5 is upper-case 'B', two different
        /// values.
        /// </summary>
        MPOS_LABEL_VECTOR_FONT_UNICODE = 'U',
        MPOS_LABEL_VECTOR_FONT_KOREA = 'K',
        MPOS_LABEL_VECTOR_FONT_CHINA_BIG5 = 'B',
        MPOS_LABEL_VECTOR_FONT_CHINA_GB = 'G',
        MPOS_LABEL_VECTOR_FONT_JAPAN = 'J',
        MPOS_LABEL_VECTOR_FONT_OCR_A = 'a',
        MPOS_LABEL_VECTOR_FONT_OCR_B = 'b',
    }

    public enum MPosLabelCircle
    {
        SIZE_1 = 1,
        SIZE_2 = 2,
        SIZE_3 = 3,
        SIZE_4 = 4,
        SIZE_5 = 5,
        SIZE_6 = 6,
    }

    public enum MPosLabelRotation
    {
        /// <summary>
        /// Each step is a quarter turn; MPosLabelPdfRotation and MPosLabelQrCodeRotation use the
        /// same four numbers.
        /// </summary>
        ROTATION_0 = 0,
        ROTATION_90 = 1,
        ROTATION_180 = 2,
        ROTATION_270 = 3,
    }

    public enum MPosLabelAlignment
    {
        MPOS_LABEL_ALIGNMENT_LEFT = 0,
        MPOS_LABEL_ALIGNMENT_RIGHT = 1,
        MPOS_LABEL_ALIGNMENT_CENTER = 2,
    }

    public enum MPosLabelBarcodeHri
    {
        HRI_OFF = 0,
        HRI_ON = 1,
    }

    public enum MPosLabelMaxicodeMode
    {
        /// <summary>
        /// drawBarcodeMaxiCode rejects any mode not listed, so 1, 5 or 6 returns
        /// MPOS_FAIL_INVALID_PARAMETER.
        /// </summary>
        MODE_2 = 2,
        MODE_3 = 3,
        MODE_4 = 4,
    }

    public enum MPosLabelPdf417ErrorCorrectionLevel
    {
        LEVEL_0 = 0,
        LEVEL_1 = 1,
        LEVEL_2 = 2,
        LEVEL_3 = 3,
        LEVEL_4 = 4,
        LEVEL_5 = 5,
        LEVEL_6 = 6,
        LEVEL_7 = 7,
        LEVEL_8 = 8,
    }

    public enum MPosLabelPdf417DataCompressionMethod
    {
        TEXT = 0,
        NUMERIC = 1,
        BINARY = 2,
    }

    public enum MPosLabelPdfBarcodeOriginPoint
    {
        CENTER = 0,
        UPPER_LEFT = 1,
    }

    public enum MPosLabelPdfRotation
    {
        ROTATION_0 = 0,
        ROTATION_90 = 1,
        ROTATION_180 = 2,
        ROTATION_270 = 3,
    }

    public enum MPosLabelQrCodeModel
    {
        MODEL_1 = 1,
        MODEL_2 = 2,
    }

    public enum MPosLabelQrCodeErrorCorrectionLevel
    {
        /// <summary>
        /// The levels are numbered 0 to 3 and not lettered; drawBarcodeQrCode writes the checked
        /// int, so level H goes out as "3".
        /// </summary>
        LEVEL_L = 0,
        LEVEL_M = 1,
        LEVEL_Q = 2,
        LEVEL_H = 3,
    }

    public enum MPosLabelQrCodeRotation
    {
        ROTATION_0 = 0,
        ROTATION_90 = 1,
        ROTATION_180 = 2,
        ROTATION_270 = 3,
    }

    /// <summary>
    /// Linear symbologies of drawBarcode1D; the number is the type field of its "B1" line.
    /// </summary>
    public enum MPosLabelBarcode1DType
    {
        /// <summary>
        /// The eleven values run from 0 to 10 with no gap.
        /// </summary>
        CODE39 = 0,
        CODE128 = 1,
        I2OF5 = 2,
        CODABAR = 3,
        CODE93 = 4,
        UPCA = 5,
        UPCE = 6,
        EAN13 = 7,
        EAN8 = 8,
        UCC_EAN128 = 9,
        CODE11 = 10
    }

    /// <summary>
    /// Kinds of drawBarcodeRSS; the number is the type field of its "B2 ... R" line.
    /// </summary>
    public enum MPosLabelRssType
    {
        RSS14 = 0,
        RSS14_TRUNCATED = 1,
        RSS14_STACKED = 2,
        RSS14_STACKED_OMNIDIRECTIONAL = 3,
        RSS_LIMITED = 4,
        RSS_EXPANDED = 5
    }

    /// <summary>
    /// Device (bitmap) fonts of drawTextDeviceFont; each value is the font character sent.
    /// </summary>
    public enum MPosLabelDeviceFont
    {
        /// <summary>
        /// The value is the digit's character code, e.g. 6PT is 48 as an int, so a command needs
        /// the (char) cast to send the digit '0' rather than the text "48".
        /// </summary>
        MPOS_LABEL_DEVICE_FONT_6PT = '0',
        MPOS_LABEL_DEVICE_FONT_8PT = '1',
        MPOS_LABEL_DEVICE_FONT_10PT = '2',
        MPOS_LABEL_DEVICE_FONT_12PT = '3',
        MPOS_LABEL_DEVICE_FONT_15PT = '4',
        MPOS_LABEL_DEVICE_FONT_20PT = '5',
        MPOS_LABEL_DEVICE_FONT_30PT = '6'
    }
}
