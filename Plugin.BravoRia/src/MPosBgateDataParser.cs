/*
 * Reassembles framed packets from bytes that arrive in arbitrary chunks and passes each frame's
 * payload to the base parser. Incoming bytes are appended to a buffer, and the buffer is scanned
 * for a three-byte marker. Each marker starts a frame whose byte 3 is a device id and whose bytes
 * 4–5 are a big-endian payload length. Complete frames are unwrapped and sent on, while an
 * incomplete last frame is kept in a fresh buffer for the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal class MPosBgateDataParser : MPosDataParser
    {
        /// <summary>
        /// Accumulates bytes across calls until a marker is found; after that it holds only the
        /// trailing incomplete frame, if any.
        /// </summary>
        private MemoryStream _MemStream;

        public MPosBgateDataParser(
            Action<int> statusDataEvent = null,
            Action<int> normalDataEvent = null
            ) : base(statusDataEvent, normalDataEvent)
        {
            MPosDebug.WriteLine("MPosDataParser MPosBgateDataParser : constructor");

            _MemStream = new MemoryStream();
        }

        public override void dataEnqueue(byte[] readByteArray)
        {
            MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : START");

            if (readByteArray != null)
            {
                _MemStream.Write(readByteArray, 0, readByteArray.Length);
            }

            if (_MemStream.Length == 0)
            {
                MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : ZERO LENGTH");

                MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : END");
            }

            // The whole buffer is scanned on each call, so a marker split across two chunks is
            // still found once both chunks have arrived.
            byte[] data = _MemStream.ToArray();

            List<int> positions = MPosByteArrayHelper.searchBytePattern(new Byte[] { 0x42, 0x58, 0x4C }, data);

            MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : positions.Count = " + positions.Count);

            if (positions.Count == 0)
            {
                MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : no patterns matched");

                MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : END");

                return;
            }

            MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : _MemStream.Position = " + _MemStream.Position);

            // Once markers exist the buffer is replaced, dropping bytes before the first marker
            // and every complete frame; only an incomplete last frame is written back below.
            _MemStream.Dispose();
            _MemStream = new MemoryStream();

            byte[] subArray = null;

            // Each frame runs from its marker to the next marker, or to the end of the data for
            // the last one; the subtraction relies on positions being in ascending order.
            for (int iy = 0; iy < positions.Count; iy++)
            {
                if (iy + 1 < positions.Count)
                {
                    subArray = MPosByteArrayHelper.getSubDataArray(data, positions[iy], (positions[iy + 1] - positions[iy]));
                }
                else
                {
                    subArray = MPosByteArrayHelper.getSubDataArray(data, positions[iy], data.Length - positions[iy]);

                    // A last frame of six bytes or fewer is saved for the next call without its
                    // length being read.
                    if (subArray.Length <= 6)
                    {
                        MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : NEED MORE DATA-1");

                        _MemStream.Write(subArray, 0, subArray.Length);

                        break;
                    }

                    // The needed size is the six header bytes plus the payload. For example,
                    // length bytes 0x00 0x05 give 5, so the frame needs 11 bytes, and a 9-byte
                    // tail is saved to wait for more data.
                    if (subArray.Length < (((subArray[4] * 256) + subArray[5]) + 6))
                    {
                        MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : subArray.Length = " + subArray.Length + ", size needed = " + (((subArray[4] * 256) + subArray[5])) + 6);
                        MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : NEED MORE DATA-2");

                        _MemStream.Write(subArray, 0, subArray.Length);

                        break;
                    }
                }

                // Frames before the last are not length-checked; Take stops at the frame end, so a
                // short frame yields a shorter payload.
                int deviceId = subArray[3];
                int dataLength = (subArray[4] * 256) + subArray[5];

                MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : deviceId = " + deviceId + ", dataLength = " + dataLength);

                // Set before calling the base parser so that its status and data callbacks report
                // this frame's device id.
                _DeviceId = deviceId;

                // All three branches forward the payload the same way and differ only in what is
                // logged.
                switch (deviceId)
                {
                    case 0: // コマンドレスポンス
                        MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : Command");

                        base.dataEnqueue(
                            subArray.Skip(6)
                            .Take(dataLength)
                            .ToArray()
                            );

                        break;

                    case 0xFF: // 接続確認 PnP of BGate
                        MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : PnP");

                        base.dataEnqueue(
                            subArray.Skip(6)
                            .Take(dataLength)
                            .ToArray()
                            );

                        break;

                    default:
                        base.dataEnqueue(
                            subArray.Skip(6)
                            .Take(dataLength)
                            .ToArray()
                            );
                        break;
                }
            }

            MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : END");
        }
    }
}
