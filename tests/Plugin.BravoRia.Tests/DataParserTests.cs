using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    /// <summary>
    /// The parsers of what the printer sends: gateway frames, the 4-byte status reports, the
    /// replies a device reads and what its status bits mean.
    /// </summary>
    public class DataParserTests
    {
        [Fact]
        public void GatewayFrames_AreUnpackedPerDevice_EvenWhenSplit()
        {
            var got = new List<(int, string)>();
            MPosBgateDataParser parser = null;
            parser = new MPosBgateDataParser(null, id =>
            {
                got.Add((id, string.Concat(parser._dataQueue)));
                parser._dataQueue.Clear();
            });

            // Two frames in one read, then a third split inside its header and its payload.
            parser.dataEnqueue(new byte[] { 0x42, 0x58, 0x4C, 0x0A, 0x00, 0x01, 0x41, 0x42, 0x58, 0x4C, 0xFF, 0x00, 0x02, 0x01, 0x0A });
            parser.dataEnqueue(new byte[] { 0x42, 0x58, 0x4C, 0x01, 0x00 });
            parser.dataEnqueue(new byte[] { 0x03, 0x61 });
            Assert.Equal(2, got.Count);
            parser.dataEnqueue(new byte[] { 0x62, 0x63 });

            Assert.Equal(new List<(int, string)> { (10, "65"), (255, "110"), (1, "979899") }, got);
        }

        [Fact]
        public void StatusReports_AreTakenOutOfTheData_AcrossReads()
        {
            var statuses = new List<int>();
            var parser = new MPosDataParser(id => statuses.Add(id), null);

            // 0x14 0x00 0x00 0x0F is a status report even when it is split over two reads; "0A"
            // looks like one until its second byte.
            parser.dataEnqueue(new byte[] { 0x41, 0x14, 0x00 });
            parser.dataEnqueue(new byte[] { 0x00, 0x0F, 0x30, 0x41 });

            Assert.Single(statuses);
            Assert.Equal(new byte[] { 0x14, 0x00, 0x00, 0x0F }, parser._statusQueue.ToArray());
            Assert.Equal(new byte[] { 0x41, 0x30, 0x41 }, parser._dataQueue.ToArray());
        }

        [Fact]
        public async Task RepliesRead_LeaveWhatFollowsForTheNextRead()
        {
            var processor = new MPosDeviceDataProcessor();

            processor.writeData(new byte[] { 0x41, 0x00, 0x42, 0x00 });
            Assert.Equal(new byte[] { 0x41 }, await processor.getDataFromMemoryStream(new byte[] { 0x00 }, 100));
            Assert.Equal(new byte[] { 0x42 }, await processor.getDataFromMemoryStream(new byte[] { 0x00 }, 100));

            processor.writeData(new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2 }, await processor.getDataFromMemoryStream(2, null, 100));
            Assert.Equal(new byte[] { 3 }, await processor.getDataFromMemoryStream(1, null, 100));
        }

        [Fact]
        public void StatusBits_PaperEndAndNearEnd()
        {
            // The third byte holds the paper end sensor (0x0C) and the near-end sensor (0x03).
            Assert.Equal(2u, MPosDevicePrinterImplementation.interpreteStatusData(new byte[] { 0x14, 0x00, 0x0C, 0x0F }));
            Assert.Equal(4u, MPosDevicePrinterImplementation.interpreteStatusData(new byte[] { 0x14, 0x00, 0x03, 0x0F }));
        }
    }
}
