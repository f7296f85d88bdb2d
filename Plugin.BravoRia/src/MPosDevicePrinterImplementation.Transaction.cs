/*
 * Switches the printer into or out of transaction mode on its shared connection. setTransaction
 * first requires an open device and a value defined in MPosTransactionMode, then treats any
 * nonzero value as entering and zero as leaving. Entering is refused with an exception if the
 * connection is already in page mode or transaction mode; otherwise the printer's and the
 * connection's flags are both set and success returns without device I/O. Leaving clears both
 * flags and then awaits the connection's clearBufferStored for this DeviceID.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Implementation for MPosControllerPrinter
    /// </summary>
    partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        #region PublicMethods

        /// <summary>
        /// Set Transaction
        /// </summary>
        /// <param name="transactionMode">
        /// 1 - Transaction
        /// 2 - Standard
        /// 0 - Line Mode
        /// </param>
        /// <returns>
        /// 0 - Success
        /// 1002 - Printer not open (NoOpenError)
        /// 1004 - invalid parameter  (illegalparamError)
        /// 207 - can't finish process (TabExist) in the middle of report
        /// 17	ERR_BAD_PARAM	Parameter error
        /// 91	ERR_PROCESSING	Performing processing
        /// 
        /// </returns>
        public async Task<int> setTransaction(int transactionMode)
        {
            MPosDebug.WriteLine("PrinterImplementation setTransaction : START", this._DebugId);

            // A closed device or missing connection is reported as a failure code rather than
            // thrown, before any parameter checks.
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_FAIL_NO_OPEN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                return (int)MPosFailure.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation setTransaction : transactionMode = " + transactionMode, this._DebugId);

            // Check transactionMode
            if (!Enum.GetValues(typeof(MPosTransactionMode)).Cast<int>().Any(x => x == transactionMode))
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_FAIL_INVALID_PARAMETER", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                return (int)MPosFailure.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Convert.ToBoolean on an int is true for any nonzero value, so 1 gives true and 0
            // gives false.
            bool bTransactionModeIn = Convert.ToBoolean(transactionMode);

            // Check Page Mode
            if (bTransactionModeIn == true && _MPosConnection._PageModeInOut == true)
            {
                // Page mode and transaction mode are kept exclusive on one connection, and this
                // conflict is thrown rather than returned as a code.
                MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_PAGEMODE_ALREADY_IN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                throw new Exception("PAGEMODE_ALREADY_IN");
            }

            // Check transaction mode
            if (bTransactionModeIn == true && _MPosConnection._TransactionModeInOut == true)
            {
                MPosDebug.WriteLine("PrinterImplementation transactionMode : MPOS_TRANSACTION_ALREADY_IN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation transactionMode : END", this._DebugId);
                throw new Exception("TRANSACTION MODE ALREADY IN");
            }

            // Both flags are written so code holding the connection sees the same state as this
            // printer.
            _TransactionModeInOut = bTransactionModeIn;
            _MPosConnection._TransactionModeInOut = bTransactionModeIn;

            // Entering needs no device call, so it returns success right away.
            if (_MPosConnection._TransactionModeInOut == true)
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                return MPosResult.MPOS_SUCCESS;
            }

            // Only the leaving path reaches here; the connection's result for this device is
            // returned unchanged.
            int result = await _MPosConnection.clearBufferStored(this.DeviceID);

            MPosDebug.WriteLine("PrinterImplementation transactionMode : END", this._DebugId);
            return result;
        }
        #endregion
    }
}
