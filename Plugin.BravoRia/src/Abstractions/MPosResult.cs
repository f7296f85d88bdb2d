/*
 * Gives names to the result numbers in several separate static classes and enums, so one number
 * such as 1002 is at the same time MPosResult.MPOS_FAIL_NO_OPEN,
 * MPosErrorCode.MPOS_ERR_NOT_OPENED, MPosFunctionResult.FAIL_NO_OPEN and MPosStatus.FailNoOpen.
 */
namespace Plugin.BravoRia.Abstractions
{
    // The result codes. Each family names the same numbers the code returns as literals:
    // 0 success, 1000 failure, 1002 not open, 1004 invalid parameter, 1006 unable to open.

    public static class MPosResult
    {
        public const int MPOS_SUCCESS = 0;
        /// <summary>
        /// Shares its value 1 with MPosStatus.FailOpened.
        /// </summary>
        public const int MPOS_ALREADY_OPEN = 1;
        public const int MPOS_FAIL = 1000;
        /// <summary>
        /// Equal to MPOS_FAIL, so a caller cannot tell a write failure from a general failure by
        /// value, and a switch cannot use both as case labels.
        /// </summary>
        public const int MPOS_FAIL_WRITE = 1000;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
        public const int MPOS_FAIL_UNABLE_TO_OPEN = 1006;
    }

    public static class MPosErrorCode
    {
        public const int MPOS_ERR_SUCCESS = 0;
        public const int MPOS_ERR_GENERAL = 1000;
        public const int MPOS_ERR_NOT_OPENED = 1002;
        public const int MPOS_ERR_INVALID_PARAMETER = 1004;
        // The file-not-found and access-denied codes that printBitmap gives for the same cases.
        public const int MPOS_ERR_OPEN = 1008;
        /// <summary>
        /// Only MPosErrorCode has 1008 and 5001; the other families stop at 1006 or below.
        /// </summary>
        public const int MPOS_ERR_UNAUTHORIZED_ACCESS = 5001;
    }

    public static class MPosFunctionResult
    {
        public const int SUCCESS = 0;
        public const int FAIL = 1000;
        public const int FAIL_PRINT = 1000;
        public const int FAIL_NO_OPEN = 1002;
        public const int ERR_NO_OPEN = 1002;
        public const int FAIL_INVALID_PARAM = 1004;
        public const int ERR_INVALID_PARAMETER = 1004;
    }

    public static class MPosConst
    {
        public const int MPOS_SUCCESS = 0;
    }

    public enum MPosStatus
    {
        /// <summary>
        /// The enums need a cast to int before they can be compared with the int constants or with
        /// the returned codes.
        /// </summary>
        Success = 0,
        FailOpened = 1,
        FailClose = 1000,
        /// <summary>
        /// 1001 appears only in this enum.
        /// </summary>
        FailInvalidType = 1001,
        FailNoOpen = 1002,
        FailInvalidParameter = 1004,
    }

    public enum MPosFailure
    {
        MPOS_FAIL_NO_OPEN = 1002,
        MPOS_FAIL_INVALID_PARAMETER = 1004,
    }

    public enum POSPrinterResult
    {
        SUCCESS = 0,
        ERR_FAILURE = 1000,
        ERR_NO_OPEN = 1002,
        ERR_PARAM = 1004,
    }
}
