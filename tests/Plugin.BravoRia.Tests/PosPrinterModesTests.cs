/*
 * Checks how MPosControllerPrinter turns code pages, page mode, transaction mode and printer
 * status into the bytes a PrinterStandIn receives for device id 10, and into the events the
 * printer raises. xUnit builds a new instance for each test, so each test gets its own StandIn on
 * a port the system picks. Open connects through the gateway or in bypass mode and then clears
 * what the opening sent, so each AssertReceived compares only the bytes the test itself caused.
 * Expected bytes are written as hex with spaces between commands, and Hex strips the spaces.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using PrinterStandIn;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    /// <summary>
    /// The POS printer's code pages, page mode, transaction mode and events against
    /// the printer stand-in, whose POS printer has id 10.
    /// </summary>
    public class PosPrinterModesTests : IAsyncLifetime
    {
        /// <summary>
        /// port: 0 lets the system pick a port, which Create later reads back from _printer.Port.
        /// </summary>
        PrinterStandIn.PrinterStandIn _printer = new PrinterStandIn.PrinterStandIn(port: 0);
        /// <summary>
        /// Set by Create so that DisposeAsync can close whichever printer the test made last.
        /// </summary>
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

        MPosControllerPrinter Create(MPosCommandMode mode)
        {
            _pos = (MPosControllerPrinter)MPosDeviceFactory.Current.createDevice(MPosDeviceType.POS_PRINTER);
            _pos.selectInterface((int)MPosInterfaceType.NETWORK, "127.0.0.1:" + _printer.Port);
            _pos.selectCommandMode((int)mode);
            return _pos;
        }

        async Task<MPosControllerPrinter> Open(MPosCommandMode mode = MPosCommandMode.BGATE)
        {
            // Id 10 is the POS printer's id, and 0 means the open succeeded.
            Assert.Equal(0, await Create(mode).openService(10, 3));
            // The stand-in may read the open's last command (GS a 15, status back on) after it returned.
            await WaitFor(() => Convert.ToHexString(_printer.Received(10)).EndsWith("1D610F"));
            // Without this clear, every expected hex string would have to begin with the opening's
            // own commands.
            _printer.ClearReceived();
            return _pos;
        }

        static byte[] Hex(string hex)
        {
            return Convert.FromHexString(hex.Replace(" ", ""));
        }

        // Waits up to 3 s until the POS printer received as many bytes as expected, then compares.
        async Task AssertReceived(string hex)
        {
            byte[] expected = Hex(hex);
            // Polls every 50 ms, at most 60 times, and stops early once enough bytes have arrived.
            // Extra bytes still fail the exact comparison below.
            for (int i = 0; i < 60 && _printer.Received(10).Length < expected.Length; i++)
            {
                await Task.Delay(50);
            }
            // Comparing hex strings makes a failure show both byte sequences in readable form.
            Assert.Equal(Convert.ToHexString(expected), Convert.ToHexString(_printer.Received(10)));
        }

        static async Task WaitFor(Func<bool> condition)
        {
            // Allows up to 100 polls of 50 ms, about 5 s. The final assert checks the condition
            // once more, so a timeout fails the test.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }

        // One row per path of getEncodedTextData: table command (ESC t n) and the text's bytes.
        [Theory]
        [InlineData((int)MPosCodePage.MPOSCODEPAGE_866, "\u0414\u0430", "1B7411 84A0")]                              // .NET page 866
        [InlineData((int)MPosCodePage.MPOSCODEPAGE_WPC775, "\u0E01", "1B741F A1")]                                  // encoded in 874
        [InlineData((int)MPosCodePage.MPOSCODEPAGE_WCP1252, "\u067E\u06CC\u06F1", "1B741B 81ED31")]                 // Farsi
        [InlineData((int)MPosCodePage.MPOSCODEPAGE_VIETNAMESE, "Ti\u1EBFng", "1B7433 5469D56E67")]                  // TCVN3
        [InlineData((int)MPosCodePage.MPOSCODEPAGE_DEVANAGARI, "\u0928\u092E\u0938\u094D\u0924\u0947", "1B7432 C6CCD7E8C2E1")]
        [InlineData((int)MPosEastAsiaCodePage.MPOSCODEPAGE_KSC, "\uD55C", "C7D1")]                                   // no table command
        [InlineData((int)MPosCodePage.MPOSCODEPAGE_864, "abc", "1B7416 4E4F5420535550504F5254454420434F444550414745")] // "NOT SUPPORTED CODEPAGE"
        public async Task PrintText_UsesTheTextEncodingsCodePagePath(int codePage, string text, string hex)
        {
            var pos = await Open();

            Assert.Equal(0, pos.setTextEncoding(codePage));
            Assert.Equal(0, await pos.printText(text, null));
            // Each row's expected hex is the row's ESC t command, which the KSC row lacks,
            // followed by the bytes of the text. In the 864 row, the message bytes named in that
            // row's comment take the place of the text.
            await AssertReceived(hex);
        }

        [Fact]
        public async Task CharacterSets_SendTheirCommands_AndRejectWhatNoSetHolds()
        {
            // Create selects the interface and mode but does not open, so the code-page calls
            // report 1002.
            var closed = Create(MPosCommandMode.BGATE);
            Assert.Equal(1002, await closed.setCharacterset((int)MPosCodePage.MPOSCODEPAGE_850));
            Assert.Equal(1002, closed.setTextEncoding((int)MPosCodePage.MPOSCODEPAGE_866));
            // The value is checked before the open state.
            Assert.Equal(1012, closed.setTextEncoding(12345));

            var pos = await Open();
            Assert.Equal(0, await pos.setCharacterset((int)MPosCodePage.MPOSCODEPAGE_850));
            Assert.Equal(0, await pos.setInternationalCharacterset((int)MPosICS.GERMANY));
            // An undefined page gives 1004 from setCharacterset but 1012 from setTextEncoding, and
            // setTextEncoding gives 1012 whether or not the printer is open.
            Assert.Equal(1004, await pos.setCharacterset(12345));
            Assert.Equal(1004, await pos.setInternationalCharacterset(99));
            Assert.Equal(1012, pos.setTextEncoding(12345));
            // An East Asian page has no table command, so nothing is written.
            Assert.Equal(1000, await pos.setCharacterset((int)MPosCodePage.MPOS_CODEPAGE_CHINA_GB2312));
            // Only the two successful calls wrote anything: ESC t 2 for page 850, then ESC R 2 for
            // GERMANY.
            await AssertReceived("1B7402 1B5202");
        }

        [Fact]
        public async Task PageMode_HoldsItsCommandsUntilLeft()
        {
            var pos = await Open();

            // Nothing is written from here on; each command is stored until page mode is left.
            Assert.Equal(0, await pos.setPagemode((int)MPosPageMode.MPOS_PAGEMODE_IN));
            Assert.Equal(0, pos.setPagemodePrintArea(0, 0, 512, 300));
            Assert.Equal(0, pos.setPagemodeDirection((int)MPosPageModeDirection.MPOS_DIRECTION_BOTTOM_TO_TOP));
            Assert.Equal(0, pos.setPagemodePosition(300, 200));
            Assert.Equal(0, await pos.printLine(0, 0, 100, 0, 2));
            Assert.Equal(0, await pos.printBox(10, 10, 200, 100, 3));
            Assert.Equal(0, await pos.printText("Hi", null));
            // The pause gives any bytes sent too early time to arrive before the emptiness check.
            await Task.Delay(300);
            Assert.Empty(_printer.Received(10));

            // Leaving sends ESC L, the stored commands and FF at once.
            Assert.Equal(0, await pos.setPagemode((int)MPosPageMode.MPOS_PAGEMODE_OUT));
            // Numbers go out as little-endian byte pairs. For example, the print area 512 by 300
            // becomes 0002 2C01, and the box corner 200 becomes C800. The text "Hi" keeps its ESC
            // t 16 in front.
            await AssertReceived("1B4C" + "1B57 0000 0000 0002 2C01" + "1B5401" + "1B24 2C01 1D24 9001"
                + "1C444C494E45 0000 0000 6400 0000 02" + "1C44424F58 0A00 0A00 C800 6400 03" + "1B7410 4869" + "0C");

            // Leaving transaction mode sends what page mode held back, too.
            _printer.ClearReceived();
            // Entering page mode again after the clear starts a new held sequence.
            Assert.Equal(0, await pos.setPagemode((int)MPosPageMode.MPOS_PAGEMODE_IN));
            Assert.Equal(0, await pos.printText("Hi", null));
            Assert.Equal(0, await pos.setTransactionmode((int)MPosTransactionMode.MPOS_TRANSACTION_OUT));
            // This time ESC L, the stored text and the transaction end (GS ( T with 02) go out,
            // with no FF and no transaction begin.
            await AssertReceived("1B4C" + "1B7410 4869" + "1D28540100 02");
        }

        [Fact]
        public async Task PageModeCalls_OutsidePageMode_AndBesideTransactionMode_Fail()
        {
            var pos = await Open();

            // Outside page mode the page-mode setters throw, whereas printLine and printBox return
            // 1000.
            var outside = Assert.Throws<Exception>(() => pos.setPagemodePrintArea(0, 0, 512, 300));
            Assert.Equal("NOT IN PAGE MODE", outside.Message);
            Assert.Throws<Exception>(() => pos.setPagemodeDirection(0));
            Assert.Throws<Exception>(() => pos.setPagemodePosition(0, 0));
            Assert.Equal(1000, await pos.printLine(0, 0, 100, 0, 2));
            Assert.Equal(1000, await pos.printBox(0, 0, 100, 100, 2));
            // 2 is neither IN nor OUT, so 1004.
            Assert.Equal(1004, await pos.setPagemode(2));

            Assert.Equal(0, await pos.setPagemode((int)MPosPageMode.MPOS_PAGEMODE_IN));
            // Inside page mode an undefined direction returns 1004 instead of throwing.
            Assert.Equal(1004, pos.setPagemodeDirection(4));
            await Assert.ThrowsAsync<Exception>(() => pos.setPagemode((int)MPosPageMode.MPOS_PAGEMODE_IN));
            await Assert.ThrowsAsync<Exception>(() => pos.setTransactionmode((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            // Page mode has to be left before transaction mode can be entered, as the next call
            // shows by succeeding.
            await pos.setPagemode((int)MPosPageMode.MPOS_PAGEMODE_OUT);

            Assert.Equal(0, await pos.setTransactionmode((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            // Entering page mode while in transaction mode throws the same message as entering
            // transaction mode twice.
            var inTransaction = await Assert.ThrowsAsync<Exception>(() => pos.setPagemode((int)MPosPageMode.MPOS_PAGEMODE_IN));
            Assert.Equal("TRANSACTION_MODE_ALREADY_IN", inTransaction.Message);
        }

        [Fact]
        public async Task TransactionModes_HoldPrintsUntilLeft()
        {
            var pos = await Open();

            // Entering transaction mode sends nothing at once, and the printed text is held.
            Assert.Equal(0, await pos.setTransactionmode((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            Assert.Equal(0, await pos.printText("A\n", null));
            await Task.Delay(300);
            Assert.Empty(_printer.Received(10));
            Assert.Equal(0, await pos.setTransactionmode((int)MPosTransactionMode.MPOS_TRANSACTION_OUT));
            // CODE_TRANS_BEGIN, the text, CODE_TRANS_END.
            await AssertReceived("1D28540100 01" + "1B7410 410A" + "1D28540100 02");
            _printer.ClearReceived();

            // setTransaction holds back without the begin and end commands.
            Assert.Equal(0, await pos.setTransaction((int)MPosTransaction.In));
            Assert.Equal(0, await pos.printText("B", null));
            await Task.Delay(300);
            Assert.Empty(_printer.Received(10));
            Assert.Equal(0, await pos.setTransaction((int)MPosTransaction.Out));
            // Only ESC t 16 and the byte 42 for "B" arrive, with no GS ( T begin or end around
            // them.
            await AssertReceived("1B7410 42");
        }

        [Fact]
        public async Task TransactionModes_AlreadyIn_Throw()
        {
            var pos = await Open();

            // 2 is outside both modes' values, so both setters return 1004, and the mode stays
            // out, as the next IN succeeding shows.
            Assert.Equal(1004, await pos.setTransactionmode(2));
            Assert.Equal(1004, await pos.setTransaction(2));
            Assert.Equal(0, await pos.setTransactionmode((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            var again = await Assert.ThrowsAsync<Exception>(() => pos.setTransactionmode((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            Assert.Equal("TRANSACTION_MODE_ALREADY_IN", again.Message);
            // setTransaction In also throws while setTransactionmode holds the printer in
            // transaction mode.
            await Assert.ThrowsAsync<Exception>(() => pos.setTransaction((int)MPosTransaction.In));
        }

        // The gateway and the bypass mode read the printer's replies through different parsers.
        [Theory]
        [InlineData(MPosCommandMode.BGATE)]
        [InlineData(MPosCommandMode.BYPASS)]
        public async Task Events_CarryAutomaticStatusBack_Replies_AndTheDisconnect(MPosCommandMode mode)
        {
            // The handlers are added after Open, so replies to the opening's own commands are not
            // captured.
            var pos = await Open(mode);
            var statuses = new ConcurrentQueue<uint>();
            var data = new ConcurrentQueue<byte[]>();
            // The handlers add to concurrent queues, which WaitFor reads while events keep
            // arriving.
            pos.statusUpdateEvent += statuses.Enqueue;
            pos.dataEvent += data.Enqueue;

            // DLE EOT 1: the printer's one-byte status reply (0x12 while normal) comes through dataEvent.
            Assert.Equal(0, await pos.directIO(new byte[] { 0x10, 0x04, 0x01 }));
            // The reply is compared as a whole one-byte array, so it has to come as a dataEvent of
            // its own.
            await WaitFor(() => data.Any(d => d.SequenceEqual(new byte[] { 0x12 })));

            // Cover open (bit 1) and paper empty (bit 2) as interpreteStatusData reads the 4-byte ASB.
            _printer.SetStatus(PrinterStatus.CoverOpen);
            await WaitFor(() => statuses.Contains(1u));
            _printer.SetStatus(PrinterStatus.PaperEmpty);
            await WaitFor(() => statuses.Contains(2u));

            // Dropping the connections is reported through statusUpdateEvent as 8.
            _printer.DisconnectAll();
            await WaitFor(() => statuses.Contains(8u));
        }
    }
}
