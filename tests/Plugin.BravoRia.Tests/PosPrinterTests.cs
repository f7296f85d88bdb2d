/*
 * Checks MPosControllerPrinter's open, print, query and close paths, and its refusal of bad
 * arguments, against a PrinterStandIn. The bytes the StandIn received for id 10 are compared with
 * the exact commands each call should send. Create builds a printer and selects the NETWORK
 * interface on the StandIn's port and a command mode. Open also opens id 10 and clears the
 * opening's bytes. Received bytes are turned into Latin1 text, so expected commands can be written
 * as C# strings.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    /// <summary>
    /// The POS printer's opening and printing against the printer stand-in, whose
    /// POS printer has id 10.
    /// </summary>
    public class PosPrinterTests : IAsyncLifetime
    {
        PrinterStandIn.PrinterStandIn _printer = new PrinterStandIn.PrinterStandIn();
        MPosControllerPrinter _pos;

        public Task InitializeAsync() => Task.CompletedTask;

        public async Task DisposeAsync()
        {
            // The gateway link is shared until its last device closes.
            if (_pos != null && _pos.isOpen())
            {
                await _pos.closeService(0);
            }
            _printer.Dispose();
        }

        MPosControllerPrinter Create(MPosCommandMode mode, string address = null)
        {
            _pos = (MPosControllerPrinter)MPosDeviceFactory.Current.createDevice(MPosDeviceType.POS_PRINTER);
            // address defaults to the StandIn's port on loopback, and only OpenWhereNothingListens
            // passes another one.
            Assert.Equal(0, _pos.selectInterface((int)MPosInterfaceType.NETWORK, address ?? "127.0.0.1:" + _printer.Port));
            Assert.Equal(0, _pos.selectCommandMode((int)mode));
            return _pos;
        }

        // Opens, then forgets what the opening sent once its last command (GS a) arrived.
        async Task<MPosControllerPrinter> Open(MPosCommandMode mode)
        {
            Assert.Equal(0, await Create(mode).openService(10, 3));
            // ReceivedAtLeast(0) returns without waiting, so this loop does the polling, up to 60
            // times 50 ms. The string is split after "\x1d" because C#'s \x escape takes up to
            // four hex digits and would read \x1da as one char.
            for (int i = 0; i < 60 && !(await ReceivedAtLeast(0)).EndsWith("\x1d" + "a\x0f"); i++)
            {
                await Task.Delay(50);
            }
            _printer.ClearReceived();
            return _pos;
        }

        async Task<string> ReceivedAtLeast(int count)
        {
            for (int i = 0; i < 60 && _printer.Received(10).Length < count; i++)
            {
                await Task.Delay(50);
            }
            // Latin1 maps each byte to the char of the same value, so the string's length equals
            // the byte count.
            return Encoding.Latin1.GetString(_printer.Received(10));
        }

        [Theory]
        [InlineData(MPosCommandMode.BGATE)]
        [InlineData(MPosCommandMode.BYPASS)]
        public async Task OpensPrintsAndCloses(MPosCommandMode mode)
        {
            var pos = await Open(mode);
            Assert.True(pos.isOpen());

            Assert.Equal(0, await pos.printText("Hello\n", null));
            // The "\x1b|bC" sequence in the text becomes ESC E 1, bold on, before the rest of the
            // text.
            Assert.Equal(0, await pos.printText("\x1b|bCBold", null));
            // The attribute expands to ESC a 2 for RIGHT, then ESC M, ESC E, ESC - and GS B, then
            // GS ! with Width 0x10 as its value, then ESC t 16 and the text.
            Assert.Equal(0, await pos.printText("Big", new MPosFontAttribute { Alignment = MPosAlignment.RIGHT, Bold = true, Width = 0x10 }));
            // Sends ESC a 1, GS h 0x32 for the height 50, GS w 2, GS H 0, and then GS k 0x45 with
            // the length 4 before the data.
            Assert.Equal(0, await pos.print1DBarcode("1234", (int)MPos1dCodeType.CODE39, 2, 50, 1, 0));
            // Byte text goes out as given, with no ESC t before it.
            Assert.Equal(0, await pos.printText(new byte[] { 0x41, 0x0A }, null));
            // With an attribute the same attribute commands come first, but still no ESC t.
            Assert.Equal(0, await pos.printText(new byte[] { 0x42 }, new MPosFontAttribute { Bold = true }));
            Assert.Equal(0, await pos.directIO(new byte[] { 0x1B, 0x40 }));

            // ESC t 16 selects the default table 1252 before each text.
            string expected = "\x1bt\x10Hello\n" + "\x1b" + "E\x01\x1bt\x10" + "Bold"
                + "\x1b" + "a\x02\x1bM\x00\x1b" + "E\x01\x1b-\x00\x1d" + "B\x00\x1d!\x10\x1bt\x10" + "Big"
                + "\x1b" + "a\x01\x1dh\x32\x1dw\x02\x1dH\x00\x1dk\x45\x04" + "1234" + "A\n"
                + "\x1b" + "a\x00\x1bM\x00\x1b" + "E\x01\x1b-\x00\x1d" + "B\x00\x1d!\x00" + "B" + "\x1b@";
            // Each "\x1b" is kept apart from a following hex letter (E, a, B) so that it stays one
            // char. Replacing ESC with "<ESC>" makes a failing comparison readable.
            Assert.Equal(expected.Replace("\x1b", "<ESC>"), (await ReceivedAtLeast(expected.Length)).Replace("\x1b", "<ESC>"));

            // The status reply that directIO leaves waiting does not reach the model name.
            string model = null;
            Assert.Equal(0, await pos.directIO(new byte[] { 0x10, 0x04, 0x01 }));
            Assert.Equal(0, await pos.getModelName(m => model = m));
            Assert.Equal("SRP-STANDIN", model);

            Assert.Equal(0, await pos.closeService(0));
            Assert.False(pos.isOpen());
            // After closeService, printing returns MPOS_FAIL_NO_OPEN instead of writing.
            Assert.Equal(MPosResult.MPOS_FAIL_NO_OPEN, await pos.printText("x", null));
        }

        [Fact]
        public async Task SecondBypassLink_LeavesTheFirstItsOwnReplies()
        {
            var pos = await Open(MPosCommandMode.BYPASS);
            // A second device on the same port opens the label printer, id 1, in bypass mode
            // beside the open POS printer.
            var label = (MPosControllerLabelPrinter)MPosDeviceFactory.Current.createDevice(MPosDeviceType.LABEL_PRINTER);
            label.selectInterface((int)MPosInterfaceType.NETWORK, "127.0.0.1:" + _printer.Port);
            label.selectCommandMode((int)MPosCommandMode.BYPASS);
            Assert.Equal(0, await label.openService(1, 3));

            string model = null;
            // The POS printer's model query is answered both while the label link is open and
            // after it has closed.
            Assert.Equal(0, await pos.getModelName(m => model = m));
            Assert.Equal("SRP-STANDIN", model);
            Assert.Equal(0, await label.closeService(0));
            Assert.Equal(0, await pos.getModelName(m => model = m));
            Assert.Equal("SRP-STANDIN", model);
        }

        [Fact]
        public async Task GatewayOpen_NeedsAListedPosIdAndAModelAnswer()
        {
            // Id 11 is a POS printer id the gateway does not list; id 1 is its label printer.
            Assert.Equal(MPosResult.MPOS_FAIL_UNABLE_TO_OPEN, await Create(MPosCommandMode.BGATE).openService(11, 3));
            Assert.Equal(MPosResult.MPOS_FAIL_UNABLE_TO_OPEN, await Create(MPosCommandMode.BGATE).openService(1, 3));
            // _pos is the printer made last, the one tried with id 1.
            Assert.False(_pos.isOpen());

            // Without an id the lowest listed one is taken, which is the label printer's.
            Assert.Equal(MPosResult.MPOS_FAIL_UNABLE_TO_OPEN, await Create(MPosCommandMode.BGATE).openService(0, 3));

            // With id 10's model query left unanswered, opening fails in both modes, so the model
            // answer is part of a successful open.
            _printer.SetModelQuerySilent(10, true);
            Assert.Equal(MPosResult.MPOS_FAIL_UNABLE_TO_OPEN, await Create(MPosCommandMode.BGATE).openService(10, 3));
            Assert.Equal(MPosResult.MPOS_FAIL_UNABLE_TO_OPEN, await Create(MPosCommandMode.BYPASS).openService(10, 3));
        }

        [Fact]
        public async Task OpenWhereNothingListens_Fails()
        {
            // Starting a listener on port 0 and stopping it leaves a port number with nothing
            // listening on it.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            Assert.Equal(MPosResult.MPOS_FAIL_UNABLE_TO_OPEN, await Create(MPosCommandMode.BYPASS, "127.0.0.1:" + port).openService(10, 3));
            Assert.False(_pos.isOpen());
        }

        [Fact]
        public async Task FactoryAndSelections_RejectUndefinedValues()
        {
            // An undefined device type gives null instead of a device.
            Assert.Null(MPosDeviceFactory.Current.createDevice((MPosDeviceType)99));
            var pos = Create(MPosCommandMode.BGATE);
            // 3 is not an interface type and 7 is not a command mode, so both calls return
            // MPOS_FAIL_INVALID_PARAMETER.
            Assert.Equal(MPosResult.MPOS_FAIL_INVALID_PARAMETER, pos.selectInterface(3, "x"));
            Assert.Equal(MPosResult.MPOS_FAIL_INVALID_PARAMETER, pos.selectCommandMode(7));
            // Selecting the interface and mode does not open the printer, so directIO returns
            // MPOS_FAIL_NO_OPEN.
            Assert.Equal(MPosResult.MPOS_FAIL_NO_OPEN, await pos.directIO(new byte[] { 1 }));
        }

        [Fact]
        public async Task OpenPrinter_RejectsBadOutput()
        {
            var pos = await Open(MPosCommandMode.BGATE);
            // A second openService on an open printer returns MPOS_ALREADY_OPEN.
            Assert.Equal(MPosResult.MPOS_ALREADY_OPEN, await pos.openService(10, 3));

            Assert.Equal(MPosResult.MPOS_FAIL_INVALID_PARAMETER, await pos.directIO(new byte[0]));
            Assert.Equal(MPosResult.MPOS_FAIL_INVALID_PARAMETER, await pos.print1DBarcode("1", 10, 2, 50, 1, 0));
            // Empty byte text gives the general MPOS_FAIL, not the invalid-parameter code.
            Assert.Equal(MPosResult.MPOS_FAIL, await pos.printText(new byte[0], null));
            await Task.Delay(200);
            // After a 200 ms pause, this checks that none of the refused calls wrote anything.
            Assert.Empty(_printer.Received(10));
        }
    }
}
