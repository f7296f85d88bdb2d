namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Control codes of the printer commands.
    /// </summary>
    public static class MPosConstants
    {
        public const byte EOT = 0x04;
        public const byte DLE = 0x10;
        public const byte ESC = 0x1B;
        public const byte GS = 0x1D;
    }

    public static class MPosCommand
    {
        public static class PrintCommand
        {
            public const byte CODE_ESC = MPosConstants.ESC;
            public const byte CODE_L = (byte)'L';
            public const byte CODE_R = (byte)'R';
            // FF: prints the page built in page mode and returns to standard mode.
            public const byte CODE_PAGE_END = 0x0C;
            // The printer's transaction markers (GS ( T with function 1 and 2): what lies between
            // them is printed as one job.
            public static readonly byte[] CODE_TRANS_BEGIN = { MPosConstants.GS, (byte)'(', (byte)'T', 0x01, 0x00, 0x01 };
            public static readonly byte[] CODE_TRANS_END = { MPosConstants.GS, (byte)'(', (byte)'T', 0x01, 0x00, 0x02 };
        }
    }

    public static class MPosExportWidthDefine
    {
        // A width that prints the image at its own size.
        public const int MPOS_BITMAP_ORIGINAL_SIZE = -2;
    }

    public static class MPosDefaultDefine
    {
        public const int BRIGHTNESS = 50;
    }
}
