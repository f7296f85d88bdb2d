/*
 * Opens a connection to a label printer and exposes drawing calls that are gated on that
 * connection. openService(deviceId, timeout) builds a connection and registers the read,
 * disconnect, connect and status handlers. It then opens the connection, resolves and validates a
 * device ID (except in broadcast mode) and checks the reported model name; if any step marks the
 * printer not open, it closes and drops the connection. The single-argument openService refuses a
 * second open and reuses the stored DeviceID. Every draw method runs checkConnection first,
 * returns its code unchanged if it is not success, and otherwise forwards to an internal overload
 * with the arguments reordered.
 */
using System;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Returns MPOS_SUCCESS only when the connection opened, the device ID was accepted, and
        /// the model check did not reject it; every other outcome returns MPOS_FAIL_UNABLE_TO_OPEN.
        /// IsOpen is the single flag the steps below share, and the cleanup after the try block
        /// decides solely from it.
        /// </summary>
        public async Task<int> openService(uint deviceId, uint timeout)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation openService : START");
            MPosDebug.WriteLine("LabelPrinterImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("LabelPrinterImplementation openService : CommandMode = " + CommandMode.ToString());

            int errorCode = MPosResult.MPOS_SUCCESS;
            // A null result returns early, before any handler is attached, so there is nothing to
            // close on this path.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            if (_MPosConnection == null) 
            {
                MPosDebug.WriteLine("LabelPrinterImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("LabelPrinterImplementation openService : END");
                return MPosResult.MPOS_FAIL_UNABLE_TO_OPEN;
            }

            try
            {
                _DeviceDataProcessor.initDataStream();
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addStatusUpdateEvent(onStatusUpdateEvent);

                // If openAsync returns false, IsOpen is never set, so the cleanup below still
                // closes the connection and reports failure.
                if (await _MPosConnection.openAsync(DeviceType, timeout))
                {
                    this.IsOpen = true;
                    // In BROADCAST mode no device ID is resolved or validated, and DeviceID keeps
                    // whatever value it already had.
                    if (CommandMode != MPosCommandMode.BROADCAST)
                    {
                        // deviceId is unsigned, so the first test only catches 0. For example, 0
                        // or 300 is replaced by the connection's lowest device ID, while 7 is kept
                        // as given.
                        if (deviceId <= 0 || deviceId >= 255) deviceId = (uint)await _MPosConnection.getLowestDeviceId(1000);

                        // A rejected ID only clears IsOpen here; the connection is closed later by
                        // the shared cleanup step.
                        if (!await _MPosConnection.isAvailableDeviceId(this, deviceId, 1000))
                        {
                            this.IsOpen = false;
                        }
                        else
                        {
                            this.DeviceID = (int)deviceId;
                        }
                    }

                    if (this.IsOpen)
                    {
                        // Cleared first so the substring test below reads only what getModelName
                        // writes during this open, not a name from an earlier one.
                        _ModelName = "";
                        // If getModelName does not return success, this block is skipped and
                        // IsOpen stays true, so the open succeeds without a model check.
                        if (MPosResult.MPOS_SUCCESS == await this.getModelName(null))
                        {
                            MPosDebug.WriteLine("LabelPrinterImplementation openService : _ModelName = " + _ModelName);
                            // The test is a case-sensitive substring match. For example, a model
                            // name starting with "SLP-" passes, while a lowercase "slp" would set
                            // IsOpen to false.
                            if (_ModelName.Contains("SLP") || _ModelName.Contains("SRP") || _ModelName.Contains("SPP") || _ModelName.Contains("XT5-"))
                            {
                                this.IsOpen = true;
                            }
                            else
                            {
                                this.IsOpen = false;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, including one from openAsync or the ID queries, is logged and
                // turned into the same failure path as a rejected device.
                MPosDebug.WriteLine("LabelPrinterImplementation openService : ex.Message = " + exception.Message);
                this.IsOpen = false;
            }

            if (!this.IsOpen)
            {
                // closeAsync runs even when openAsync failed or threw. Nulling the field
                // afterwards leaves no half-open connection in the instance.
                await _MPosConnection.closeAsync(3);
                _MPosConnection = null;
                errorCode = MPosResult.MPOS_FAIL_UNABLE_TO_OPEN;
            }
            else
            {
                errorCode = MPosResult.MPOS_SUCCESS;
            }

            // Only successful opens in ALWAYS_ONLINE mode register DeviceID with the connection
            // builder.
            if (CommandMode == MPosCommandMode.ALWAYS_ONLINE && errorCode == MPosResult.MPOS_SUCCESS)
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }

            MPosDebug.WriteLine("LabelPrinterImplementation openService : END");

            return errorCode;
        }

        /// <summary>
        /// Returns MPOS_ALREADY_OPEN without touching the connection when IsOpen is already true;
        /// otherwise it reopens with the stored DeviceID.
        /// </summary>
        public async Task<int> openService(uint timeout)
        {
            if (this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation openService : END");
                return MPosResult.MPOS_ALREADY_OPEN;
            }
            // DeviceID is an int. A negative value such as -1 casts to 4294967295, which is at
            // least 255, so the full overload replaces it with the lowest device ID.
            return await openService((uint)DeviceID, timeout);
        }

        /// <summary>
        /// brightness is clamped to the 0..100 range here. The internal call takes brightness
        /// before the position, and isCompress before isDithering, which is the reverse of this
        /// signature's order.
        /// </summary>
        public async Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width, int brightness = 50, bool isDithering = true, bool isCompress = true)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }

            // For example, 150 becomes 100 and -5 becomes 0; values already inside the range pass
            // through unchanged.
            if (100 < brightness) brightness = 100;
            if (brightness < 0) brightness = 0;

            return await async_DrawImageWithFile(filePath, brightness, startPosX, startPosY, width, isCompress, isDithering);
        }
        /// <summary>
        /// This mirrors drawImageFile but takes the image as a base64 string. Brightness is clamped
        /// the same way before forwarding.
        /// </summary>
        public async Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width, int brightness = 50, bool isDithering = true, bool isCompress = true)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }

            if (100 < brightness) brightness = 100;
            if (brightness < 0) brightness = 0;

            // The leading int brightness argument selects the internal overload instead of
            // recursing into this public method.
            return await drawImageWithBase64(brightness, xPos, yPos, width, isCompress, base64String, isDithering);
        }
        /// <summary>
        /// The default option 'B' and thickness 2 are passed on as they are. Their meaning is left
        /// to the drawBlock body.
        /// </summary>
        public async Task<int> drawBlock(int startPosX, int startPosY, int endPosX, int endPosY, char option = 'B', int thickness = 2)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // Putting the char option first selects the internal overload rather than this public
            // one.
            return await drawBlock(option, startPosX, startPosY, endPosX, endPosY, thickness);
        }
        public async Task<int> drawBarcode1D(string data, int xPos, int yPos, int barcodeType, int widthNarrow, int widthWide, int height, int hri, int quietZoneWidth, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // Unlike the overload-based forwards, this one goes to a separately named async_
            // method with the arguments in the same order.
            return await async_DrawBarcode1D(data, xPos, yPos, barcodeType, widthNarrow, widthWide, height, hri, quietZoneWidth, rotation);
        }
        public async Task<int> drawBarcodeMaxiCode(string data, int xPos, int yPos, int mode)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // The int mode moves to the front so the call resolves to the internal overload.
            return await drawBarcodeMaxiCode(mode, data, xPos, yPos);
        }
        public async Task<int> drawBarcodePDF417(string data, int xPos, int yPos, int maximumRowCount, int maximumColumnCount, int errorCorrectionLevel, int dataCompressionMethod, bool hri, int barcodeOriginPoint, int moduleWidth, int barHeight, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // The four int settings (error correction, compression, origin point, rotation) lead
            // the argument list, and the two maximum counts move to the end.
            return await drawBarcodePDF417(errorCorrectionLevel, dataCompressionMethod, barcodeOriginPoint, rotation, data, xPos, yPos, hri, moduleWidth, barHeight, maximumRowCount, maximumColumnCount);
        }
        public async Task<int> drawBarcodeQRCode(string data, int xPos, int yPos, int size, int model, int errorCorrectionLevel, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // The target name differs in case from this method (Qr vs QR), and model, error
            // correction level and rotation lead the arguments.
            return await drawBarcodeQrCode(model, errorCorrectionLevel, rotation, data, xPos, yPos, size);
        }
        public async Task<int> drawBarcodeDataMatrix(string data, int xPos, int yPos, int size, bool reverse, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // Rotation moves to the front so the call resolves to the internal overload.
            return await drawBarcodeDataMatrix(rotation, data, xPos, yPos, size, reverse);
        }
        public async Task<int> drawBarcodeAztec(string data, int xPos, int yPos, int size, bool extendedChannel, int errorCorrectionLevel, bool menuSymbol, int numberOfSymbols, string optionalID, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // Rotation leads the arguments; every other parameter keeps its relative order.
            return await drawBarcodeAztec(rotation, data, xPos, yPos, size, extendedChannel, errorCorrectionLevel, menuSymbol, numberOfSymbols, optionalID);
        }
        public async Task<int> drawBarcodeCode49(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, int hri, int startingMode, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // This forwards unchanged to the async_ variant, in the same argument order.
            return await async_DrawBarcodeCode49(data, xPos, yPos, widthNarrow, widthWide, height, hri, startingMode, rotation);
        }
        public async Task<int> drawBarcodeCodaBlock(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, char mode, int numberOfRowToEncode)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // The char mode moves to the front; numberOfRowToEncode stays last.
            return await drawBarcodeCodaBlock(mode, data, xPos, yPos, widthNarrow, widthWide, height, securityLevel, numberOfCharactersPerRow, numberOfRowToEncode);
        }
        public async Task<int> drawBarcodeMicroPDF(string data, int xPos, int yPos, int moduleWidth, int moduleHeight, int mode, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // Rotation leads; the module sizes and mode follow the position in their original
            // order.
            return await drawBarcodeMicroPDF(rotation, data, xPos, yPos, moduleWidth, moduleHeight, mode);
        }
        public async Task<int> drawBarcodeIMB(string data, int xPos, int yPos, bool hri, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // Rotation moves to the front; hri stays last.
            return await drawBarcodeIMB(rotation, data, xPos, yPos, hri);
        }
        public async Task<int> drawBarcodeMSI(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int checkDigitSelection, bool printCheckDigit, int hri, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // This forwards to the async_ variant with the arguments unchanged.
            return await async_DrawBarcodeMSI(data, xPos, yPos, narrowWidth, wideWidth, height, checkDigitSelection, printCheckDigit, hri, rotation);
        }
        public async Task<int> drawBarcodePlessey(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, bool printCheckDigit, int hri, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // This forwards to the async_ variant with the arguments unchanged.
            return await async_DrawBarcodePlessey(data, xPos, yPos, narrowWidth, wideWidth, height, printCheckDigit, hri, rotation);
        }
        public async Task<int> drawBarcodeTLC39(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int rowHeightOfMicroPDF417, int narrowWidthOfMicroPDF417, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // This forwards to the async_ variant with the arguments unchanged.
            return await async_DrawBarcodeTLC39(data, xPos, yPos, narrowWidth, wideWidth, height, rowHeightOfMicroPDF417, narrowWidthOfMicroPDF417, rotation);
        }
        public async Task<int> drawBarcodeRSS(string data, int xPos, int yPos, int barcodeType, int magnification, int separatorHeight, int barcodeHeight, int segmentWidth, int rotation)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // This forwards to the async_ variant with the arguments unchanged.
            return await async_DrawBarcodeRSS(data, xPos, yPos, barcodeType, magnification, separatorHeight, barcodeHeight, segmentWidth, rotation);
        }
        public async Task<int> drawTextVectorFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool italic, bool rightToLeft, int alignment)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // The char font selection, rotation and alignment lead the arguments; the remaining
            // parameters keep their relative order.
            return await drawTextVectorFont(fontSelection, rotation, alignment, data, xPos, yPos, fontWidth, fontHeight, rightSpace, reverse, bold, italic, rightToLeft);
        }
        public async Task<int> drawTextDeviceFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool rightToLeft, int alignment)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // Unlike the vector-font call, this one keeps the public argument order and goes to an
            // async_ method.
            return await async_DrawTextDeviceFont(data, xPos, yPos, fontSelection, fontWidth, fontHeight, rightSpace, rotation, reverse, bold, rightToLeft, alignment);
        }

        /// <summary>
        /// openService registers this handler on the connection. Raw bytes are passed straight to
        /// _dataEvent, and are dropped if nothing is subscribed.
        /// </summary>
        void onDataReadEvent(byte[] dataArray)
        {
            _dataEvent?.Invoke(dataArray);
        }

    }
}
