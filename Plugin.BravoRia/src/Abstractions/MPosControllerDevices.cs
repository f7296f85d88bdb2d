/*
 * Declares the contracts between callers and the printer code. IMPosDeviceFactory.createDevice
 * returns the shared MPosControllerDevices type, which callers cast to MPosControllerPrinter or
 * MPosControllerLabelPrinter to match the requested device type. On either device they select an
 * interface and a command mode, open the service, send output and close it. MposLookup refreshes
 * and returns lists of found printers. The internal IMPosConnection is the link the devices write
 * through: bytes go out by writeAsync with a device id, and replies come back through delegates
 * registered with its add and remove methods.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// What every device made by the factory offers: interface and command mode selection,
    /// opening and closing, raw output and the data and status events.
    /// </summary>
    public interface MPosControllerDevices
    {
        int selectInterface(int interfaceType, string address);
        /// <summary>
        /// Takes an MPosCommandMode value cast to int, such as BGATE or BYPASS.
        /// </summary>
        int selectCommandMode(int commandMode);
        /// <summary>
        /// With a single argument, openService(5) binds to the timeout-only overload below, because
        /// C# prefers the candidate that omits no optional parameter, so 5 becomes the timeout, not
        /// a device id. openService() with no arguments can only bind to the timeout-only overload.
        /// </summary>
        Task<int> openService(uint deviceId, uint timeout = 3);
        Task<int> openService(uint timeout = 3);
        /// <summary>
        /// The close timeout defaults to 0, not to the 3 used by the open calls.
        /// </summary>
        Task<int> closeService(uint closeTimeout = 0);
        /// <summary>
        /// A plain synchronous check, unlike the awaited open and close calls.
        /// </summary>
        bool isOpen();
        /// <summary>
        /// Sends the given bytes as they are; the example passes ASCII text this way.
        /// </summary>
        Task<int> directIO(byte[] data);
        int setTextEncoding(int textEncoding);
        Task<int> setTransaction(int transactionMode);
        /// <summary>
        /// The model name is handed to the delegate; the task itself yields only a result code.
        /// </summary>
        Task<int> getModelName(Action<string> modelDelegate);
        /// <summary>
        /// Received bytes are raised to handlers through this event, while status updates arrive
        /// separately as a uint.
        /// </summary>
        event Action<byte[]> dataEvent;
        event Action<uint> statusUpdateEvent;
    }

    /// <summary>
    /// The POS (receipt) printer.
    /// </summary>
    public interface MPosControllerPrinter : MPosControllerDevices
    {
        /// <summary>
        /// A call such as printText(null) with an untyped null does not compile, since null
        /// converts to both string and byte[] and neither overload is better.
        /// </summary>
        Task<int> printText(string data, MPosFontAttribute attribute = null);
        Task<int> printText(byte[] data, MPosFontAttribute attribute = null);
        /// <summary>
        /// The symbology is an MPos1dCodeType value cast to int, as in the example's JAN13 call.
        /// </summary>
        Task<int> print1DBarcode(string data, int symbology, int width, int height, int alignment, int textPosition);
        /// <summary>
        /// A string argument always binds to this file-path overload, because string is more
        /// specific than Object; any other image object goes to the overload below.
        /// </summary>
        Task<int> printBitmap(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress);
        Task<int> printBitmap(Object platformImage, int width, int alignment, int brightness, bool isDithering, bool isCompress);
        Task<int> printBitmapWithBase64(string base64String, int width, int alignment, int brightness, bool isDithering, bool isCompress);
        /// <summary>
        /// Only the page range has defaults; -1 is passed for both when no range is given.
        /// </summary>
        Task<int> printPdfFile(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress, int startPage = -1, int endPage = -1);
        Task<int> printLine(int x1, int y1, int x2, int y2, int thickness);
        Task<int> printBox(int x1, int y1, int x2, int y2, int thickness);
        Task<int> setCharacterset(int characterset);
        Task<int> setInternationalCharacterset(int internationalCharacterset);
        /// <summary>
        /// Page mode is switched by an awaited call, while its print area, direction and position
        /// below are set by plain int calls.
        /// </summary>
        Task<int> setPagemode(int pageMode);
        int setPagemodePrintArea(int x, int y, int width, int height);
        int setPagemodeDirection(int direction);
        int setPagemodePosition(int x, int y);
        /// <summary>
        /// Declared in addition to setTransaction in the base interface, so a printer reference
        /// exposes both.
        /// </summary>
        Task<int> setTransactionmode(int transactionMode);
    }

    /// <summary>
    /// The label printer.
    /// </summary>
    public interface MPosControllerLabelPrinter : MPosControllerDevices
    {
        /// <summary>
        /// The version string is handed to the delegate; the task yields only a result code.
        /// </summary>
        Task<int> getFirmwareVersion(Action<string> versionDelegate);
        /// <summary>
        /// Unlike the POS printer, which has separate calls, the label printer takes the character
        /// set and the international set in one call.
        /// </summary>
        Task<int> setCharacterset(int charset, int internationalCharset);
        Task<int> setWidth(int labelWidth);
        Task<int> setLength(char mediaType, int labelLength, int gapLength, int offsetLength);
        Task<int> setMargin(int horizontalMargin, int verticalMargin);
        Task<int> setBackFeedOption(bool bEnable, int stepQuantity = 0);
        Task<int> setPrintingType(char printingType);
        Task<int> setAutoCutter(bool enable, int period = 1);
        Task<int> setCuttingPosition(int cuttingPosition);
        Task<int> setOffset(int offset);
        Task<int> setOrientation(char orientation);
        Task<int> setDensity(int density);
        Task<int> setSpeed(int speed);
        Task<int> setBufferMode(bool doubleBufferEnable);
        /// <summary>
        /// The draw calls only build the label; this call prints the buffered label the given
        /// number of times.
        /// </summary>
        Task<int> printBuffer(int numberOfCopies);
        Task<int> printRawData(byte[] data);
        /// <summary>
        /// Returns a uint rather than the int result code that every other call here yields.
        /// </summary>
        Task<uint> checkPrinterStatus();
        Task<int> drawCircle(int startPosX, int startPosY, int sizeSelection, int multiplier);
        /// <summary>
        /// The image calls default to brightness 50 with dithering and compression on, whereas the
        /// POS printer's printBitmap calls have no defaults.
        /// </summary>
        Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width, int brightness = 50, bool isDithering = true, bool isCompress = true);
        Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width, int brightness = 50, bool isDithering = true, bool isCompress = true);
        Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width, int brightness = 50, bool isDithering = true, bool isCompress = true);
        /// <summary>
        /// The block option and thickness default to 'B' and 2.
        /// </summary>
        Task<int> drawBlock(int startPosX, int startPosY, int endPosX, int endPosY, char option = 'B', int thickness = 2);
        /// <summary>
        /// The parameter order ends hri, quietZoneWidth, rotation, while the command line built
        /// from it puts rotation before hri.
        /// </summary>
        Task<int> drawBarcode1D(string data, int xPos, int yPos, int barcodeType, int widthNarrow, int widthWide, int height, int hri, int quietZoneWidth, int rotation);
        Task<int> drawBarcodeMaxiCode(string data, int xPos, int yPos, int mode);
        Task<int> drawBarcodePDF417(string data, int xPos, int yPos, int maximumRowCount, int maximumColumnCount, int errorCorrectionLevel, int dataCompressionMethod, bool hri, int barcodeOriginPoint, int moduleWidth, int barHeight, int rotation);
        Task<int> drawBarcodeQRCode(string data, int xPos, int yPos, int size, int model, int errorCorrectionLevel, int rotation);
        Task<int> drawBarcodeDataMatrix(string data, int xPos, int yPos, int size, bool reverse, int rotation);
        Task<int> drawBarcodeAztec(string data, int xPos, int yPos, int size, bool extendedChannel, int errorCorrectionLevel, bool menuSymbol, int numberOfSymbols, string optionalID, int rotation);
        Task<int> drawBarcodeCode49(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, int hri, int startingMode, int rotation);
        Task<int> drawBarcodeCodaBlock(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, char mode, int numberOfRowToEncode);
        Task<int> drawBarcodeMicroPDF(string data, int xPos, int yPos, int moduleWidth, int moduleHeight, int mode, int rotation);
        Task<int> drawBarcodeIMB(string data, int xPos, int yPos, bool hri, int rotation);
        Task<int> drawBarcodeMSI(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int checkDigitSelection, bool printCheckDigit, int hri, int rotation);
        Task<int> drawBarcodePlessey(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, bool printCheckDigit, int hri, int rotation);
        Task<int> drawBarcodeTLC39(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int rowHeightOfMicroPDF417, int narrowWidthOfMicroPDF417, int rotation);
        Task<int> drawBarcodeRSS(string data, int xPos, int yPos, int barcodeType, int magnification, int separatorHeight, int barcodeHeight, int segmentWidth, int rotation);
        /// <summary>
        /// The vector-font call takes an italic flag that drawTextDeviceFont below does not have,
        /// so the two differ by one parameter from bold onward.
        /// </summary>
        Task<int> drawTextVectorFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool italic, bool rightToLeft, int alignment);
        Task<int> drawTextDeviceFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool rightToLeft, int alignment);
    }

    /// <summary>
    /// Callers pick the device kind by MPosDeviceType and receive the common interface, which they
    /// cast themselves.
    /// </summary>
    public interface IMPosDeviceFactory
    {
        MPosControllerDevices createDevice(MPosDeviceType deviceType);
    }

    /// <summary>
    /// Finds printers on the network and paired Bluetooth printers.
    /// </summary>
    public interface MposLookup
    {
        /// <summary>
        /// Pairs with a named printer using the given PIN code; the timeout defaults to 5, above
        /// the 3 of refreshDeivcesList.
        /// </summary>
        Task<int> requestPairing(Object obj, string printerName, string pinCode, int timeout = 5);
        /// <summary>
        /// The name is used exactly as spelt here. It returns a result code; the found printers are
        /// read afterwards through getDeviceList or the per-interface list calls.
        /// </summary>
        Task<int> refreshDeivcesList(int interfaceType, int timeout = 3);
        /// <summary>
        /// The example guards this result against null before iterating over it.
        /// </summary>
        ObservableCollection<MposConnectionInformation> getDeviceList(int interfaceType);
        ObservableCollection<MposConnectionInformation> getBluetoothDevicesList();
        ObservableCollection<MposConnectionInformation> getEthernetDeviceList();
        ObservableCollection<MposConnectionInformation> getWifiDevicesList();
    }

    /// <summary>
    /// One link to the printer, as the devices use it.
    /// </summary>
    internal interface IMPosConnection
    {
        /// <summary>
        /// These two flags are kept on the connection object rather than on a device.
        /// </summary>
        bool _PageModeInOut { get; set; }
        bool _TransactionModeInOut { get; set; }

        /// <summary>
        /// The open takes the device type, so the connection knows which kind of device it serves.
        /// </summary>
        Task<bool> openAsync(MPosDeviceType deviceType, uint timeout = 3);
        Task<bool> closeAsync(uint timeout = 3);
        bool isConnected();
        /// <summary>
        /// The device-id calls have their own default timeouts, 1500 and 1000, apart from the 3 of
        /// open and close.
        /// </summary>
        Task<int> getLowestDeviceId(uint timeout = 1500);
        Task<bool> isAvailableDeviceId(object deviceType, uint deviceId, uint timeout = 1000);
        /// <summary>
        /// Returns a byte count; the label drawing code treats zero or less as failure and always
        /// passes true, true and 3000.
        /// </summary>
        Task<int> writeAsync(int deviceId, byte[] data, bool storeData = true, bool addBgtHeader = true, uint timeoutInmilliseconds = 3000);
        void setBufferStored(byte[] data, bool addHeaer = true);
        /// <summary>
        /// Clearing the stored buffer takes a device id, while setting it does not.
        /// </summary>
        Task<int> clearBufferStored(int deviceId);

        /// <summary>
        /// Handlers are added and removed through method pairs rather than C# events, so a caller
        /// must keep the same delegate instance to remove it later.
        /// </summary>
        void addDataReadEvent(Action<int, byte[]> dataDelegate);
        void removeDataReadEvent(Action<int, byte[]> dataDelegate);
        void addStatusUpdateEvent(Action<int, byte[]> statusDelegate);
        void removeStatusUpdateEvent(Action<int, byte[]> statusDelegate);
        void addConnectedEvent(Action connectedDelegate);
        void removeConnectedEvent(Action connectedDelegate);
        void addDisconnectedEvent(Action disconnectedDelegate);
        void removeDisconnectedEvent(Action disconnectedDelegate);
    }
}
