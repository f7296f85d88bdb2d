namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// How printText prints a text. Width and Height are the size bits of GS ! n: width in the
    /// high nibble (0x00 .. 0x70), height in the low one (0x00 .. 0x07).
    /// </summary>
    public class MPosFontAttribute
    {
        public int CodePage { get; set; } = (int)MPosCodePage.MPOSCODEPAGE_1252;
        public MPosAlignment Alignment { get; set; } = MPosAlignment.LEFT;
        public MPosFontType FontType { get; set; } = MPosFontType.TYPE_A;
        public bool Bold { get; set; }
        public MPosFontUnderline Underline { get; set; }
        public bool Reverse { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// A printer that the lookup found.
    /// </summary>
    public class MposConnectionInformation
    {
        public MPosInterfaceType IntefaceType { get; set; }
        public string Name { get; set; }
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public string PortNumber { get; set; }
        public string BluetoohDeviceId { get; set; }
    }
}
