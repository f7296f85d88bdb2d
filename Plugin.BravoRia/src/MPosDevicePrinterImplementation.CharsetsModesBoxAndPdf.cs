/*
 * Implements the character-set, page-mode, transaction-mode, box and PDF members of the printer
 * controller by building command bytes and handing them to the shared _MPosConnection for
 * this.DeviceID. Every method requires IsOpen and a non-null connection, and the methods that
 * write directly turn a write count of zero or less into MPOS_ERR_GENERAL. Page mode and
 * transaction mode are flags kept both on this object and on the connection, and neither can be
 * entered while the other is on. Entering a mode stores an opening command in the connection
 * buffer, and leaving it stores a closing command and awaits clearBufferStored. printBox is
 * refused outside page mode, and printPdfFile renders the chosen pages and passes each one to
 * printBitmap.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using static Plugin.BravoRia.Abstractions.MPosCommand;
using static Plugin.BravoRia.Abstractions.MPosDebug;

using Windows.Foundation;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
using Windows.Storage;
using Windows.Graphics.Imaging;

using System.IO;

namespace Plugin.BravoRia
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        #region MPosControllerPrinter

        /// <summary>
        /// A value passes if it matches any MPosCodePage member or lies in 0 to 100 inclusive, so
        /// 100 is accepted even if no enum member equals it, while 101 must be a member. Validation
        /// runs before the open check, so a bad value on a closed device returns
        /// MPOS_ERR_INVALID_PARAMETER rather than MPOS_ERR_NOT_OPENED.
        /// </summary>
        public async Task<int> setCharacterset(int characterset)
        {
            int ret = MPosErrorCode.MPOS_ERR_SUCCESS;

            MPosDebug.WriteLine("PrinterImplementation setCharacterset : START", this._DebugId);
            Boolean isValid = Enum.GetValues(typeof(MPosCodePage)).Cast<int>().Any(x => x == characterset);
            if ((characterset >= 0)
                && (characterset <= 100))
            {
                isValid = true;
            }
            if (isValid == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", this._DebugId);
                return MPosErrorCode.MPOS_ERR_INVALID_PARAMETER;
            }

            if ((this.IsOpen == false) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setCharacterset : MPOS_FAIL_NO_OPEN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", this._DebugId);
                return MPosErrorCode.MPOS_ERR_NOT_OPENED;
            }


            byte[] cmd = getCharactersetCmd(characterset);

            int nWriteByteCount = 0;
            // If getCharactersetCmd returns null, nothing is written, nWriteByteCount stays 0, and
            // the method returns MPOS_ERR_GENERAL below.
            if (cmd != null)
            {
                nWriteByteCount = await this._MPosConnection.writeAsync(this.DeviceID, cmd,
                                                        true, true, this._WriteTimeoutMilliseconds);
            }
            MPosDebug.WriteLine("PrinterImplementation setCharacterset : written bytes = " + nWriteByteCount, this._DebugId);

            MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", this._DebugId);

            if (nWriteByteCount <= 0)
            {
                ret = MPosErrorCode.MPOS_ERR_GENERAL;
            }

            return ret;
        }

        /// <summary>
        /// Unlike setCharacterset, only values equal to an MPosICS member are accepted, with no
        /// numeric range fallback. The command is three bytes, ESC R n, with n being the value cast
        /// to a byte.
        /// </summary>
        public async Task<int> setInternationalCharacterset(int internationalCharacterset)
        {
            int ret = MPosErrorCode.MPOS_ERR_SUCCESS;

            MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : START", this._DebugId);
            Boolean isValid = Enum.GetValues(typeof(MPosICS)).Cast<int>().Any(x => x == internationalCharacterset);
            if (isValid == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", this._DebugId);
                return MPosErrorCode.MPOS_ERR_INVALID_PARAMETER;
            }

            if ((this.IsOpen == false) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : MPOS_FAIL_NO_OPEN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", this._DebugId);
                return MPosErrorCode.MPOS_ERR_NOT_OPENED;
            }


            byte[] cmd = new byte[3];
            cmd[0] = PrintCommand.CODE_ESC;
            cmd[1] = PrintCommand.CODE_R;
            cmd[2] = (byte)internationalCharacterset;

            int nWriteByteCount = await this._MPosConnection.writeAsync(this.DeviceID, cmd,
                                                        true, true, this._WriteTimeoutMilliseconds);

            MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : written bytes = " + nWriteByteCount, this._DebugId);

            MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", this._DebugId);

            if (nWriteByteCount <= 0)
            {
                ret = MPosErrorCode.MPOS_ERR_GENERAL;
            }

            return ret;
        }


        /// <summary>
        /// Checks the connection before the parameter, so an invalid mode on a closed device
        /// returns MPOS_ERR_NOT_OPENED, which is the opposite order from the character-set methods.
        /// </summary>
        public async Task<int> setPagemode(int pageMode)
        {
            int ret = MPosErrorCode.MPOS_ERR_SUCCESS; 

            MPosDebug.WriteLine("PrinterImplementation setPagemode : START");

            if ((this.IsOpen == false) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                return MPosErrorCode.MPOS_ERR_NOT_OPENED;
            }


            MPosDebug.WriteLine("PrinterImplementation setPagemode : setPagemode = " + pageMode);

            Boolean isValid = Enum.GetValues(typeof(MPosPageMode)).Cast<int>().Any(x => x == pageMode);
            if (isValid == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                return MPosErrorCode.MPOS_ERR_INVALID_PARAMETER;
            }

            // Convert.ToBoolean treats any nonzero value as entering page mode and zero as leaving
            // it. Only values that are MPosPageMode members reach this point.
            Boolean bPageModeInOut = Convert.ToBoolean(pageMode);
            if (bPageModeInOut == true)
            {
                // Entering is refused by throwing an exception, not by returning an error code, if
                // the connection is already in transaction mode or in page mode. Callers must
                // therefore catch instead of checking the result.
                if (this._MPosConnection._TransactionModeInOut == true)
                {
                    MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_TRANSACTION_ALREADY_IN");
                    MPosDebug.WriteLine("PrinterImplementation setPagemode : END");

                    throw new System.Exception("TRANSACTION_MODE_ALREADY_IN");
                }
                else
                {
                    if (this._MPosConnection._PageModeInOut == true)
                    {
                        MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_PAGEMODE_ALREADY_IN");
                        MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                        throw new System.Exception("PAGE_MODE_ALREADY_IN");
                    }
                    else
                    {
                        this._PageModeInOut = bPageModeInOut;
                        this._MPosConnection._PageModeInOut = bPageModeInOut;
                    }
                }
            }
            else
            {
                // Leaving always clears both flags, even when page mode was not on, and still goes
                // on to store the end command.
                this._PageModeInOut = bPageModeInOut;
                this._MPosConnection._PageModeInOut = bPageModeInOut;
            }

            if (this._MPosConnection._PageModeInOut == true)
            {
                // ESC L is only stored through setBufferStored with the true flag, and no write is
                // awaited here, so entering page mode returns success without waiting on the
                // device.
                this._MPosConnection.setBufferStored(new byte[] { PrintCommand.CODE_ESC, PrintCommand.CODE_L }, true);
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                return MPosErrorCode.MPOS_ERR_SUCCESS;
            }
            else
            {

                // On leaving, CODE_PAGE_END is stored and then clearBufferStored is awaited. Its
                // return value becomes the method's result, so a device-side failure is reported
                // only by this call.
                this._MPosConnection.setBufferStored(new byte[] { PrintCommand.CODE_PAGE_END }, true);
                ret = await this._MPosConnection.clearBufferStored(this.DeviceID);
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                return ret;
            }

        }

        /// <summary>
        /// Mirrors setPagemode for transaction mode. It uses the same open-then-validate order and
        /// the same exception-based refusal when a mode is already active.
        /// </summary>
        public async Task<int> setTransactionmode(int transactionMode)
        {
            int ret = MPosErrorCode.MPOS_ERR_SUCCESS;

            MPosDebug.WriteLine("PrinterImplementation setTransactionmode : START");

            if ((this.IsOpen == false) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setTransactionmode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setTransactionmode : END");
                MPosDebug.WriteLine("PrinterImplementation setTransactionmode : return = " + ret);
                return MPosErrorCode.MPOS_ERR_NOT_OPENED;
            }


            MPosDebug.WriteLine("PrinterImplementation setTransactionmode = : " + transactionMode);

            Boolean isValid = Enum.GetValues(typeof(MPosTransactionMode)).Cast<int>().Any(x => x == transactionMode);
            if (isValid == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setTransactionmode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation setTransactionmode : END");
                MPosDebug.WriteLine("PrinterImplementation setTransactionmode : return = " + ret);
                return MPosErrorCode.MPOS_ERR_INVALID_PARAMETER;
            }


            // Nonzero means begin a transaction and zero means end it, after the value has been
            // confirmed to be an MPosTransactionMode member.
            Boolean bTransactionModeInOut = Convert.ToBoolean(transactionMode);
            if (bTransactionModeInOut == true)
            {
                // A transaction cannot begin inside page mode or inside another transaction. Both
                // cases throw with the message text rather than returning a code.
                if (this._MPosConnection._PageModeInOut == true)
                {
                    MPosDebug.WriteLine("Printer setTransactionmode : MPOS_PAGEMODE_ALREADY_IN");
                    MPosDebug.WriteLine("Printer setTransactionmode : END");
                    MPosDebug.WriteLine("Printer setTransactionmode : return = " + ret);
                    throw new System.Exception("PAGE_MODE_ALREADY_IN"); // -6
                }
                else
                {
                    if (this._MPosConnection._TransactionModeInOut == true)
                    {
                        MPosDebug.WriteLine("Printer setTransactionmode : MPOS_TRANSACTION_ALREADY_IN");
                        MPosDebug.WriteLine("Printer setTransactionmode : END");
                        MPosDebug.WriteLine("Printer setTransactionmode : return = " + ret);
                        throw new System.Exception("TRANSACTION_MODE_ALREADY_IN"); // -4
                    }
                    else
                    {
                        this._TransactionModeInOut = bTransactionModeInOut;
                        this._MPosConnection._TransactionModeInOut = bTransactionModeInOut;
                    }
                }
            }
            else
            {
                // Ending clears both flags without checking whether a transaction was actually
                // open.
                this._TransactionModeInOut = bTransactionModeInOut;
                this._MPosConnection._TransactionModeInOut = bTransactionModeInOut;
            }


            if (this._MPosConnection._TransactionModeInOut == true)
            {
                // CODE_TRANS_BEGIN is stored and success is returned at once. The matching
                // CODE_TRANS_END is stored when the transaction ends, and that path returns
                // whatever clearBufferStored yields.
                this._MPosConnection.setBufferStored(MPosCommand.PrintCommand.CODE_TRANS_BEGIN, true);
                MPosDebug.WriteLine("PrinterImplementation setTransactionmode : END");
                return MPosErrorCode.MPOS_ERR_SUCCESS; 
            }
            else
            {
                this._MPosConnection.setBufferStored(MPosCommand.PrintCommand.CODE_TRANS_END, true);
                ret = await this._MPosConnection.clearBufferStored(this.DeviceID);
                MPosDebug.WriteLine("PrinterImplementation setTransactionmode : END");
                return ret;
            }

        }

        //----------------------------------------------------------------------------------
        // Graphic Functions
        //----------------------------------------------------------------------------------
        public async Task<int> printBox(int x1, int y1, int x2, int y2, int thickness)
        {
            // Draws a rectangle only while the connection is in page mode; otherwise it returns
            // MPOS_ERR_GENERAL without writing anything.
            MPosDebug.WriteLine("PrinterImplementation printBox : START", this._DebugId);

            if ((this.IsOpen == false) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation printBox : MPOS_FAIL_NO_OPEN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation printBox : END");
                return MPosErrorCode.MPOS_ERR_NOT_OPENED;
            }

            if (this._MPosConnection._PageModeInOut == false)
            {
                MPosDebug.WriteLine("PrinterImplementation printBox : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation printBox : END");
                return MPosErrorCode.MPOS_ERR_GENERAL;
            }


            int nWriteByteCount = 0;
            // Five fixed header bytes are followed by nine parameter bytes filled below: four
            // 16-bit coordinates and one thickness byte.
            byte[] cmd = new byte[] { 0x1C, 0x44, 0x42, 0x4F, 0x58, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };

            try
            {
                //DBOX
                if (x1 < 0) x1 = 0;
                // Negative coordinates are clamped to 0, and thickness is clamped to the range 0
                // to 16 before encoding.
                if (y1 < 0) y1 = 0;
                if (x2 < 0) x2 = 0;
                if (y2 < 0) y2 = 0;
                if (thickness < 0) thickness = 0;
                if (thickness >= 16) thickness = 16;

                // Each coordinate is sent low byte first. For example, x1 = 300 gives 300 % 256 =
                // 44 and 300 / 256 = 1, so the bytes are 44 then 1.
                cmd[5] = (byte)(x1 % 256);
                cmd[6] = (byte)(x1 / 256);
                cmd[7] = (byte)(y1 % 256);
                cmd[8] = (byte)(y1 / 256);
                cmd[9] = (byte)(x2 % 256);
                cmd[10] = (byte)(x2 / 256);
                cmd[11] = (byte)(y2 % 256);
                cmd[12] = (byte)(y2 / 256);
                cmd[13] = (byte)thickness;

                // Unlike the other writes in this file, this one passes no timeout argument. Any
                // exception inside the try is logged and swallowed, leaving nWriteByteCount at 0
                // so the method returns MPOS_ERR_GENERAL.
                nWriteByteCount = await this._MPosConnection.writeAsync(this.DeviceID, cmd, true, true);
            }
            catch (System.Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printBox : Exception = " + e.Message);
            }
            MPosDebug.WriteLine("PrinterImplementation printBox : written bytes = " + nWriteByteCount);

            MPosDebug.WriteLine("PrinterImplementation printBox : END");
            if (nWriteByteCount <= 0)
            {
                return MPosErrorCode.MPOS_ERR_GENERAL;
            }
            return MPosErrorCode.MPOS_ERR_SUCCESS;
        }

        /// <summary>
        /// Prints pages of a PDF by rendering each one to a bitmap and passing it to printBitmap
        /// with the same width, alignment, brightness, dithering and compression settings. Page
        /// numbers are zero-based, and the default of -1 means the first page for startPage and the
        /// last page for endPage.
        /// </summary>
        public async Task<int> printPdfFile(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress, int startPage = -1, int endPage = -1)
        {

            // ret starts as MPOS_ERR_GENERAL, so a run that prints no page, or that fails before
            // the first page, reports failure.
            int ret = MPosErrorCode.MPOS_ERR_GENERAL;

            MPosDebug.WriteLine("PrinterImplementation printPdfFile : START");

            if ((this.IsOpen == false) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : END");
                return MPosErrorCode.MPOS_ERR_NOT_OPENED;
            }

            MPosDebug.WriteLine("PrinterImplementation printPdfFile : filePath = " + filePath);
            MPosDebug.WriteLine("PrinterImplementation printPdfFile : width = " + width + ", alignment = " + alignment + ", brightness = " + brightness);
            MPosDebug.WriteLine("PrinterImplementation printPdfFile : isDithering = " + isDithering.ToString() + ", isCompress = " + isCompress.ToString());

            //------------------------------------------------------------
            try
            {
                Windows.Data.Pdf.PdfDocument pdfDocument = null;
                // Failures to locate, open or parse the file surface as exceptions and are handled
                // by the catch below, not by an early return.
                Windows.Storage.StorageFile file = await Windows.Storage.StorageFile.GetFileFromPathAsync(filePath);
                pdfDocument = await Windows.Data.Pdf.PdfDocument.LoadFromFileAsync(file);

                //----------------------------------------------------------------------
                // https://docs.microsoft.com/en-us/uwp/api/windows.data.pdf.pdfrendererrotation?view=winrt-19041

                if (startPage <= 0)
                    startPage = 0;
                // Bounds are clamped into the document. With 5 pages, startPage 7 and endPage 2
                // become startPage 4; then startPage > endPage sets startPage to 2, so only page 2
                // prints. With both left at -1, pages 0 to 4 print.
                if (startPage >= pdfDocument.PageCount)
                    startPage = (int)pdfDocument.PageCount - 1;

                if (endPage < 0)
                    endPage = (int)pdfDocument.PageCount - 1;
                if (endPage >= pdfDocument.PageCount)
                    endPage = (int)pdfDocument.PageCount - 1;

                if (startPage > endPage)
                    startPage = endPage;


                // With zero pages, both bounds become -1. The uint start then compares as
                // 4294967295, which is greater than -1, so the body never runs and ret stays
                // MPOS_ERR_GENERAL.
                for (uint nCurPage = (uint)startPage; nCurPage <= endPage; nCurPage++)
                {
                    using Windows.Data.Pdf.PdfPage pdfPage = pdfDocument.GetPage(nCurPage);
                    // The bitmap takes the page's Size truncated to whole numbers, while the
                    // printed width is passed separately to printBitmap. The PdfPage is disposed
                    // at the end of each iteration because of the using declaration.
                    WriteableBitmap renderTargetBitmap = new WriteableBitmap((int)pdfPage.Size.Width, (int)pdfPage.Size.Height);

                    using (InMemoryRandomAccessStream inMemoryRandomAccessStream = new InMemoryRandomAccessStream())
                    {
                        // RenderToStreamAsync encodes the page into the in-memory stream, and
                        // SetSourceAsync reads it into the bitmap, so both awaits must finish
                        // before the using block closes the stream.
                        await pdfPage.RenderToStreamAsync(inMemoryRandomAccessStream);
                        await renderTargetBitmap.SetSourceAsync(inMemoryRandomAccessStream);

                        // The first page that printBitmap does not report as success stops the
                        // loop, and its code becomes the result; pages before it have already been
                        // sent. Success is returned only when the last page attempted succeeded.
                        ret = await printBitmap(renderTargetBitmap, width, alignment, brightness, isDithering, isCompress);
                        if (ret != MPosErrorCode.MPOS_ERR_SUCCESS)
                        {
                            MPosDebug.WriteLine("PrinterImplementation printPdfFile : printBitmap failed, break the loop");
                            break;
                        }
                    }

                    renderTargetBitmap = null;

                }// end of for (int nCurPage = (int)startPage; nCurPage <= endPage; nCurPage++)

                pdfDocument = null;
            }

        catch (System.Exception e)
            {
                // Any exception from loading or rendering lands here. Two HResults are mapped,
                // logged as unauthorized access and file not found. Any other exception leaves ret
                // as it was, which is MPOS_ERR_SUCCESS if earlier pages printed before the
                // failure.
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : Exception Code = 0x" + e.HResult.ToString("X2"));
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : Exception = " + e.ToString());
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : END");
                if (e.HResult == -2147024891)
                {
                    ret = MPosErrorCode.MPOS_ERR_UNAUTHORIZED_ACCESS;
                    MPosDebug.WriteLine("PrinterImplementation printPdfFile : UnauthorizedAccessException");
                }
                if (e.HResult == -2147024894)
                {
                    // File not found 
                    MPosDebug.WriteLine("PrinterImplementation printPdfFile : FileNotFoundException");
                    ret = MPosErrorCode.MPOS_ERR_OPEN;
                }
            }
            //------------------------------------------------------------

            return ret;
        }

        #endregion

    }
}
