using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia;
using Plugin.BravoRia.Abstractions;
using PrinterStandIn;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    /// <summary>
    /// The label printer against the printer stand-in, whose label printer has id 1.
    /// </summary>
    public class LabelPrinterTests : IAsyncLifetime
    {
        const int Rotation0 = (int)MPosLabelRotation.ROTATION_0;
        const int HriOn = (int)MPosLabelBarcodeHri.HRI_ON;
        const int Left = (int)MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_LEFT;

        PrinterStandIn.PrinterStandIn _printer = new PrinterStandIn.PrinterStandIn();
        /// <summary>
        /// The device a test made through Create; DisposeAsync closes it only if it is still open.
        /// </summary>
        MPosControllerLabelPrinter _label;

        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            // The gateway link is shared until its last device closes.
            if (_label != null && _label.isOpen())
            {
                await _label.closeService();
            }
            _printer.Dispose();
        }

        /// <summary>
        /// Only sets the interface and mode, leaving openService to the caller, so tests can use a
        /// closed device or check a failed open.
        /// </summary>
        MPosControllerLabelPrinter Create(MPosCommandMode mode)
        {
            _label = (MPosControllerLabelPrinter)MPosDeviceFactory.Current.createDevice(MPosDeviceType.LABEL_PRINTER);
            _label.selectInterface((int)MPosInterfaceType.NETWORK, "127.0.0.1:" + _printer.Port);
            _label.selectCommandMode((int)mode);
            return _label;
        }

        async Task<MPosControllerLabelPrinter> Open(MPosCommandMode mode = MPosCommandMode.BGATE)
        {
            // Opens device id 1 and requires result 0.
            Assert.Equal(0, await Create(mode).openService(1, 3));
            return _label;
        }

        string[] Lines()
        {
            return Encoding.Latin1.GetString(_printer.Received(1)).Split("\r\n");
        }

        // Waits up to 3 s until, for each start, a line the stand-in received starts with it.
        async Task AssertReceived(params string[] starts)
        {
            // 60 tries with 50 ms pauses bound the wait to about 3 s; the assertions then run on
            // one fresh read and name any missing prefix.
            for (int i = 0; i < 60 && !starts.All(s => Lines().Any(l => l.StartsWith(s))); i++)
            {
                await Task.Delay(50);
            }
            string[] lines = Lines();
            foreach (string start in starts)
            {
                Assert.Contains(lines, l => l.StartsWith(start));
            }
        }

        [Theory]
        [InlineData(MPosCommandMode.BGATE)]
        [InlineData(MPosCommandMode.BYPASS)]
        public async Task OpenService_AnswersModelAndFirmware_ThenCloses(MPosCommandMode mode)
        {
            var label = await Open(mode);
            string model = null, firmware = null;

            Assert.Equal(0, await label.getModelName(m => model = m));
            Assert.Equal(0, await label.getFirmwareVersion(f => firmware = f));
            Assert.Equal(0, await label.closeService());

            Assert.Equal("SLP-STANDIN", model);
            Assert.Equal("V1.10", firmware);
            Assert.False(label.isOpen());
            await AssertReceived("CB@^PI1", "CB@^PI2");
        }

        [Fact]
        public async Task OpenService_OtherModel_Fails()
        {
            _printer.Dispose();
            _printer = new PrinterStandIn.PrinterStandIn(devices: new Dictionary<int, (string, string)> { [1] = ("ABC-100", "V1") });

            // Bypass mode: a failed gateway open leaves the shared gateway link behind.
            Assert.Equal(1006, await Create(MPosCommandMode.BYPASS).openService(1, 3));
            Assert.False(_label.isOpen());
        }

        [Fact]
        public async Task Settings_SendTheirCommands()
        {
            var label = await Open();

            Assert.Equal(0, await label.setWidth(400));
            Assert.Equal(0, await label.setLength((char)MPosLabelMediaType.GAP, 300, 24, 0));
            Assert.Equal(0, await label.setMargin(10, 5));
            Assert.Equal(0, await label.setBackFeedOption(true, 5));
            Assert.Equal(0, await label.setPrintingType((char)MPosLabelPrintingType.DIRECT_THERMAL));
            Assert.Equal(0, await label.setAutoCutter(true, 5));
            Assert.Equal(0, await label.setCuttingPosition(30));
            Assert.Equal(0, await label.setOffset(-30));
            Assert.Equal(0, await label.setOrientation((char)MPosLabelOrientation.TOP));
            Assert.Equal(0, await label.setDensity(15));
            Assert.Equal(0, await label.setSpeed(3));
            Assert.Equal(0, await label.setBufferMode(true));

            // A few of the mappings: true with 5 gives "SF1,5" for back feed but "CUTy,5" for the
            // cutter, and gap media puts G into "SL300,24,G,0".
            await AssertReceived("SW400", "SL300,24,G,0", "SM10,5", "SF1,5", "STd", "CUTy,5", "TA30", "SA-30", "SOT", "SD15", "SS3", "SB1");
        }

        [Fact]
        public async Task Settings_OutOfRange_AreClamped()
        {
            var label = await Open();

            Assert.Equal(0, await label.setDensity(25));
            Assert.Equal(0, await label.setOffset(-150));
            Assert.Equal(0, await label.drawBarcodeRSS("0123", -5, 20, (int)MPosLabelRssType.RSS14, 15, 0, 30, 40, Rotation0));

            // Density 25 becomes 20 and offset -150 becomes -100. In the RSS line, x -5 becomes 0,
            // 15 becomes 10, 0 becomes 1 and 40 becomes 22, in the same field order as the
            // unclamped RSS call in DrawCalls_SendTheirCommandLines.
            await AssertReceived("SD20", "SA-100", "B20,20,R,0,10,1,30,22,0,'0123'");
        }

        [Fact]
        public async Task PrintBufferAndRawData_Arrive()
        {
            var label = await Open();

            // Raw data goes out as given, so it has to carry its own CR LF to form a line.
            Assert.Equal(0, await label.printRawData(Encoding.ASCII.GetBytes("RAW1\r\n")));
            Assert.Equal(0, await label.printBuffer(2));

            await AssertReceived("RAW1", "P2");
        }

        [Fact]
        public async Task CheckPrinterStatus_FollowsStandInStatus()
        {
            var label = await Open();

            Assert.Equal(0u, await label.checkPrinterStatus());
            _printer.SetStatus(PrinterStatus.CoverOpen);
            // Cover open is reported as status 1.
            Assert.Equal(1u, await label.checkPrinterStatus());
        }

        [Fact]
        public async Task SetTransaction_HoldsCommandsBackUntilLeaving()
        {
            var label = await Open();

            Assert.Equal(0, await label.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            Assert.Equal(0, await label.setWidth(400));
            // A fixed pause rather than polling: within 300 ms the held command must not have been
            // sent. DoesNotContain compares whole lines.
            await Task.Delay(300);
            Assert.DoesNotContain("SW400", Lines());

            Assert.Equal(0, await label.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_OUT));
            await AssertReceived("SW400");
        }

        [Fact]
        public async Task SetTransaction_AlreadyIn_Throws()
        {
            var label = await Open();

            Assert.Equal(0, await label.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            // Entering a transaction twice throws rather than returning a code.
            await Assert.ThrowsAsync<Exception>(() => label.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
        }

        [Fact]
        public async Task DrawCalls_SendTheirCommandLines()
        {
            var label = await Open();

            Assert.Equal(0, await label.drawBlock(10, 20, 300, 20, (char)MPosLabelBlock.BLOCK_HORIZONTAL_LINE));
            Assert.Equal(0, await label.drawBlock(10, 20, 300, 80, (char)MPosLabelBlock.BLOCK_NEW_FILL_BOX));
            Assert.Equal(0, await label.drawCircle(10, 20, (int)MPosLabelCircle.SIZE_1, 2));
            Assert.Equal(0, await label.drawBarcode1D("123456", 10, 20, (int)MPosLabelBarcode1DType.CODE128, 2, 4, 50, HriOn, 0, Rotation0));
            Assert.Equal(0, await label.drawBarcodeMaxiCode("MAXI", 10, 20, (int)MPosLabelMaxicodeMode.MODE_2));
            Assert.Equal(0, await label.drawBarcodePDF417("PDF", 10, 20, 3, 4, 1, 0, true, 0, 2, 10, Rotation0));
            Assert.Equal(0, await label.drawBarcodeQRCode("QR", 10, 20, 4, (int)MPosLabelQrCodeModel.MODEL_2, (int)MPosLabelQrCodeErrorCorrectionLevel.LEVEL_M, Rotation0));
            Assert.Equal(0, await label.drawBarcodeDataMatrix("DM", 10, 20, 3, false, Rotation0));
            Assert.Equal(0, await label.drawBarcodeAztec("AZ", 10, 20, 4, false, 0, false, 1, "", Rotation0));
            Assert.Equal(0, await label.drawBarcodeCode49("C49", 10, 20, 2, 4, 30, HriOn, 0, Rotation0));
            Assert.Equal(0, await label.drawBarcodeCodaBlock("CB", 10, 20, 2, 4, 30, false, 10, (char)MPosLabelCodaBlockMode.STACK_MODE_A, 3));
            Assert.Equal(0, await label.drawBarcodeMicroPDF("MP", 10, 20, 2, 10, 0, Rotation0));
            Assert.Equal(0, await label.drawBarcodeIMB("0123", 10, 20, true, Rotation0));
            Assert.Equal(0, await label.drawBarcodeMSI("1234", 10, 20, 2, 4, 30, 1, true, HriOn, Rotation0));
            Assert.Equal(0, await label.drawBarcodePlessey("5678", 10, 20, 2, 4, 30, false, HriOn, Rotation0));
            Assert.Equal(0, await label.drawBarcodeTLC39("TLC", 10, 20, 2, 4, 30, 3, 2, Rotation0));
            Assert.Equal(0, await label.drawBarcodeRSS("0123", 10, 20, (int)MPosLabelRssType.RSS_LIMITED, 2, 1, 30, 22, Rotation0));
            Assert.Equal(0, await label.drawTextVectorFont("Vec", 10, 20, (char)MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_UNICODE, 20, 20, 0, Rotation0, false, false, false, false, Left));
            Assert.Equal(0, await label.drawTextDeviceFont("Dev", 10, 20, (char)MPosLabelDeviceFont.MPOS_LABEL_DEVICE_FONT_12PT, 2, 2, -1, Rotation0, false, true, false, Left));

            // Two of the prefixes stop after their first fields, so only the start of those
            // barcode lines is checked. Text data is quoted in single quotes after the layout
            // fields, and the device-font spacing -1 is kept as is.
            await AssertReceived("BD10,20,300,20,D", "BD10,20,300,80,C", "CD10,20,1,2", "B110,20,1,2,4,50,0,1,0,'123456'", "B210,20,M,2,'MAXI'",
                "B410,20,", "B310,20,0,2,", "B210,20,D,3,N,0,'DM'", "B210,20,A,4,0,0,0,1,,0,'AZ'",
                "B210,20,F,2,4,30,1,0,0,'C49'", "B210,20,C,2,4,30,0,10,A,3,0,'CB'", "B210,20,B,2,10,0,0,'MP'",
                "B310,20,I,0,1,'0123'", "B110,20,M,2,4,30,1,1,1,0,'1234'", "B110,20,P,2,4,30,0,1,0,'5678'",
                "B110,20,T,2,4,30,3,2,0,'TLC'", "B210,20,R,4,2,1,30,22,0,'0123'",
                "V10,20,U,20,20,+0,N,N,N,0,L,0,'Vec'", "T10,20,3,2,2,-1,B,N,0,L,0,'Dev'");
        }

        [Fact]
        public async Task SetCharactersetAndTextEncoding_ChooseTheTextBytes()
        {
            var label = await Open();

            Assert.Equal(0, await label.setCharacterset((int)MPosLabelCodePage.CP850, (int)MPosICS.UK));
            Assert.Equal(0, await label.drawTextDeviceFont("\u00e9", 0, 0, '0', 1, 1, 0, Rotation0, false, false, false, Left));
            // setTextEncoding returns its code without awaiting and still sends a CS line, as the
            // expected "CS3,6" shows.
            Assert.Equal(0, label.setTextEncoding((int)MPosLabelCodePage.CP1252));
            Assert.Equal(0, await label.drawTextDeviceFont("\u00e8", 0, 0, '0', 1, 1, 0, Rotation0, false, false, false, Left));

            // é is 0x82 in CP850, è is 0xE8 in CP1252.
            await AssertReceived("CS3,1", "T0,0,0,1,1,+0,N,N,0,L,0,'\u0082'", "CS3,6", "T0,0,0,1,1,+0,N,N,0,L,0,'\u00e8'");
        }

        [Fact]
        public async Task Events_CarryRepliesAndStatus()
        {
            var label = await Open();
            var received = new List<byte>();
            // The handler runs on the device's read loop, so received is locked both here and
            // where the test reads it.
            label.dataEvent += data => { lock (received) received.AddRange(data); };

            Assert.Equal(0u, await label.checkPrinterStatus());

            // The event is raised on the read loop right after the reply is stored.
            string text = "";
            // Status 0 reaches dataEvent as the raw reply "0\r\n"; the loop waits up to about 3 s
            // for it.
            for (int i = 0; i < 60 && text != "0\r\n"; i++)
            {
                await Task.Delay(50);
                lock (received) text = Encoding.ASCII.GetString(received.ToArray());
            }
            Assert.Equal("0\r\n", text);

            // A status the printer sends by itself comes through statusUpdateEvent: 1 is cover open.
            uint status = 0;
            // Subscribed only now, so the earlier checkPrinterStatus reply cannot have set status.
            label.statusUpdateEvent += s => status = s;
            _printer.SetStatus(PrinterStatus.CoverOpen);
            for (int i = 0; i < 60 && status == 0; i++)
            {
                await Task.Delay(50);
            }
            Assert.Equal(1u, status);
        }

        [Fact]
        public async Task ClosedDevice_Returns1002()
        {
            // Created but never opened: every call returns 1002, checkPrinterStatus as an unsigned
            // value and setTextEncoding without awaiting.
            var label = Create(MPosCommandMode.BGATE);

            Assert.Equal(1002, await label.setDensity(10));
            Assert.Equal(1002, await label.printBuffer(1));
            Assert.Equal(1002u, await label.checkPrinterStatus());
            Assert.Equal(1002, await label.drawBarcode1D("1", 0, 0, 0, 1, 1, 1, 0, 0, Rotation0));
            Assert.Equal(1002, label.setTextEncoding((int)MPosLabelCodePage.CP1252));
        }

        [Fact]
        public async Task InvalidEnumValues_Return1004_AndSendNothing()
        {
            var label = await Open();

            // The orientation 'X', barcode type 99, MSI value 7, font 'z', rotation 9 and
            // transaction mode 5 each return 1004.
            Assert.Equal(1004, await label.setOrientation('X'));
            Assert.Equal(1004, await label.drawBarcode1D("1", 0, 0, 99, 1, 1, 1, HriOn, 0, Rotation0));
            Assert.Equal(1004, await label.drawBarcodeMSI("1", 0, 0, 1, 1, 1, 0, false, 7, Rotation0));
            Assert.Equal(1004, await label.drawTextDeviceFont("x", 0, 0, 'z', 1, 1, 0, Rotation0, false, false, false, Left));
            Assert.Equal(1004, await label.drawTextDeviceFont("x", 0, 0, '0', 1, 1, 0, 9, false, false, false, Left));
            Assert.Equal(1004, await label.setTransaction(5));

            // P1 is sent after the rejected calls, so waiting for it gives any line they might
            // have sent time to arrive before the check below.
            Assert.Equal(0, await label.printBuffer(1));
            await AssertReceived("P1");
            // SO, B1 and T0 are the prefixes that lines from the rejected orientation, 1D or MSI
            // barcode, and device-font text calls would start with.
            Assert.DoesNotContain(Lines(), l => l.StartsWith("SO") || l.StartsWith("B1") || l.StartsWith("T0"));
        }
    }
}
