/*
 * Buffers bytes arriving from a device and hands them out as framed responses. writeData appends
 * incoming chunks to a shared MemoryStream under a lock, while the two getDataFromMemoryStream
 * overloads poll that stream every 10 ms. They stop when a delimiter pattern appears, when a byte
 * count is reached, or when the timeout passes. Each read takes a snapshot, swaps in a fresh
 * stream and writes back any bytes past the consumed frame so they stay queued for the next read.
 * After clearDataStream, initDataStream has to run before a read, since the readers use the stream
 * without a null check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal class MPosDeviceDataProcessor
    {
        /// <summary>
        /// Created up front so writes and reads work without first calling initDataStream.
        /// </summary>
        private MemoryStream  _DataStream = new MemoryStream();
        /// <summary>
        /// Guards writes, snapshots and swaps of _DataStream, since writeData and the readers may
        /// be called from different threads.
        /// </summary>
        private readonly object _Locker = new object();

        /// <summary>
        /// Leaves the stream null, so writeData silently drops incoming bytes until initDataStream
        /// creates a new one.
        /// </summary>
        public void clearDataStream()
        {
            lock (_Locker)
            {
                if (_DataStream != null) _DataStream.Dispose();
                _DataStream = null;
            }
        }

        public void initDataStream()
        {
            MPosDebug.WriteLine("MPosDeviceDataProcessor initDataStream :  START");
            lock (_Locker)
            {
                if (_DataStream != null)
                {
                    _DataStream.Dispose();
                    _DataStream = null;
                }

                _DataStream = new MemoryStream();
                _DataStream.Position = 0;
            }

            MPosDebug.WriteLine("MPosDeviceDataProcessor initDataStream :  END");
        }

        public void writeData(Byte[] data)
        {
            lock (_Locker)
            {
                MPosDebug.WriteLine($"MPosDeviceDataProcessor onDataReadEvent : data in Hexa = {MPosByteArrayHelper.hexaString(data)}");
                // Null data or a cleared stream makes this a no-op. Each Write leaves Position at
                // the end, so chunks always append in arrival order.
                if (data != null && _DataStream != null)
                {
                    _DataStream.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Delimiter-framed read that returns the bytes before the first match of expectedData and
        /// drops the delimiter itself. For example, with buffer 01 02 0D 0A 05 and pattern 0D 0A
        /// the match is at index 2, so it returns 01 02 and leaves 05 buffered. On timeout it
        /// returns the whole buffer, or null if nothing arrived.
        /// </summary>
        public async Task<Byte[]> getDataFromMemoryStream(byte[] expectedData, int timeout = 1500)
        {
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-1 = " + _DataStream.Length);

            List<int> index = null;

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            while (true)
            {
                await Task.Delay(10);

                // The stopwatch is paused during the scan so only waiting time counts toward the
                // timeout, not the search over a growing buffer.
                stopWatch.Stop();
                // Scans a full copy of the buffer on every poll; only the first match position is
                // used below.
                lock (_Locker) index = MPosByteArrayHelper.searchBytePattern(expectedData, _DataStream.ToArray());
                if (index.Count > 0)
                {
                    break;
                }
                else
                {
                    if (stopWatch.ElapsedMilliseconds > timeout)
                    {
                        MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : TIME-OUT ");
                        break;
                    }
                    else
                    {
                        stopWatch.Start();
                    }
                }
            }

            Byte[] bytes = null;
            lock (_Locker)
            {
                if (_DataStream.Length == 0)
                {
                    MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : no data read");
                    return null;
                }
                else
                {
                    Byte[] receivedData = _DataStream.ToArray();

                    // Replacing the stream rather than trimming it gives the leftover bytes a
                    // clean stream starting at Position 0.
                    _DataStream.Dispose();
                    _DataStream = new MemoryStream();

                    if (index.Count > 0)
                    {
                        bytes = receivedData.Take(index.First()).ToArray();

                        // Skipping the match index plus the pattern length removes the delimiter,
                        // so the next read starts at the byte after it.
                        Byte[] leftOver = receivedData.Skip(index.First() + expectedData.Length).Take(receivedData.Length).ToArray();
                        _DataStream.Write(leftOver, 0, leftOver.Length);
                    }
                    else
                    {
                        bytes = receivedData;
                    }
                }
            }

            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-2 = " + _DataStream.Length);

            return bytes;
        }

        /// <summary>
        /// Length-framed read that waits until expectedDataLength bytes are buffered, returns
        /// exactly that many and keeps the surplus. For example, with 4 expected and 6 buffered it
        /// returns the first 4 and 2 remain. A length of zero or less waits out the full timeout
        /// and returns everything.
        /// </summary>
        public async Task<Byte[]> getDataFromMemoryStream(int expectedDataLength, Action<Byte[]> readEvent = null, int timeout = 1500)
        {
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : expectedDataLength = " + expectedDataLength + ", timeout = " + timeout);
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-1 = " + _DataStream.Length);

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // Position works as the buffered byte count because writes only append and leave
            // Position at the end.
            while (expectedDataLength <= 0 || _DataStream.Position < expectedDataLength)
            {
                await Task.Delay(10);

                stopWatch.Stop();
                if (stopWatch.ElapsedMilliseconds > timeout)
                {
                    MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : TIME-OUT ");
                    break;
                }
                stopWatch.Start();
            }

            Byte[] bytes = null;
            lock (_Locker)
            {
                if (_DataStream.Length == 0)
                {
                    MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : no data read");
                    return null;
                }
                else
                {
                    Byte[] receivedData = _DataStream.ToArray();

                    _DataStream.Dispose();
                    _DataStream = new MemoryStream();

                    if (expectedDataLength > 0)
                    {
                        bytes = receivedData.Take(expectedDataLength).ToArray();

                        Byte[] leftOver = receivedData.Skip(expectedDataLength).Take(receivedData.Length).ToArray();
                        _DataStream.Write(leftOver, 0, leftOver.Length);
                    }
                    else
                    {
                        bytes = receivedData;
                    }
                }
            }

            // Runs outside the lock. It is not reached when the buffer was empty, because that
            // case returns early.
            readEvent?.Invoke(bytes);

            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-2 = " + _DataStream.Length);

            return bytes;
        }
    }
}
