/*
 * Separates a byte stream into four-byte status sequences and ordinary data. Each byte is tested
 * against an allowed set for its position within a status. Bytes matching positions 0 through 3 in
 * a row form a status, which goes to _statusQueue and raises the status callback. Everything else,
 * including a partial match that breaks off, goes to _dataQueue in arrival order. Matching state
 * lives in fields, so a status split across two calls is still recognised, and subclasses set
 * _DeviceId before calling dataEnqueue so both callbacks receive it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal class MPosDataParser
    {
        protected static readonly Object _Locker = new Object();
        /// <summary>
        /// _statusQueue is cleared when it holds more than this many bytes just before a new status
        /// is added.
        /// </summary>
        protected const int MaxStack = 12;

        /// <summary>
        /// Position (0–3) of the next status byte to test; reaching 4 means a status is complete.
        /// </summary>
        protected int _statusIdxToCompare = 0;
        /// <summary>
        /// Number of candidate bytes held in _dbASBTemp; it is incremented together with
        /// _statusIdxToCompare.
        /// </summary>
        protected int _tempDataIdx = 0;
        /// <summary>
        /// Stays -1 until a subclass assigns it, and is passed unchanged to both callbacks.
        /// </summary>
        protected int _DeviceId = -1;
        protected int _nRepeatCount = 4;
        /// <summary>
        /// Candidate status bytes, copied to _statusQueue once all four match.
        /// </summary>
        protected byte[] _dbAsBSave = new byte[4];
        /// <summary>
        /// A second copy of the candidate bytes, flushed to data if the match fails.
        /// </summary>
        protected byte[] _dbASBTemp = new byte[8];

        public Queue<byte> _statusQueue { get; private set; } = new Queue<byte>();
        public Queue<byte> _dataQueue { get; private set; } = new Queue<byte>();
        /// <summary>
        /// Staging queue that is emptied into _dataQueue at the end of each loop pass.
        /// </summary>
        protected Queue<byte> _tempDataQueue { get; set; } = new Queue<byte>();

        /// <summary>
        /// Invoked with _DeviceId after each complete status.
        /// </summary>
        protected event Action<int> _StatusDataEnQueueEvent;
        /// <summary>
        /// Invoked with _DeviceId once per call when data is pending.
        /// </summary>
        protected event Action<int> _NormalDataEnQueueEvent;

        public MPosDataParser(Action<int> statusDataEvent = null, Action<int> normalDataEvent = null)
        {
            MPosDebug.WriteLine("MPosDataParser MPosDataParser : constructor");

            if (statusDataEvent != null)
            {
                _StatusDataEnQueueEvent += statusDataEvent;
            }

            if (normalDataEvent != null)
            {
                _NormalDataEnQueueEvent += normalDataEvent;
            }
        }

        protected bool is1stASB(byte dbData)
        {
            switch (dbData)
            {
                case 92:
                case 60:
                case 52:
                case 28:
                case 20:
                case 16:
                case 88:
                case 56:
                case 48:
                case 84:
                case 24:
                    break;

                default:
                    return false;
            }

            return true;
        }

        protected bool is2ndASB(byte dbData)
        {
            switch (dbData)
            {
                case 1:
                case 2:
                case 4:
                case 8:
                case 0:
                case 32:
                case 64:
                case 96:
                    break;

                default:
                    return false;
            }

            return true;
        }

        protected bool is3rdASB(byte dbData)
        {
            switch (dbData)
            {
                case 0:
                case 3:
                case 12:
                case 15:
                case 128:
                    break;

                default:
                    return false;
            }

            return true;
        }

        protected bool is4thASB(byte dbData)
        {
            switch (dbData)
            {
                case 15:
                case 79:
                case 0:
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Routes a byte to the allowed-set test for status position np, and any np outside 0–3
        /// gives false. For example, 16, 0, 0, 0 passes positions 0, 1, 2 and 3 in turn and forms a
        /// status.
        /// </summary>
        protected bool compareASB(byte dbByte, int np)
        {
            switch (np)
            {
                case 0:
                    return this.is1stASB(dbByte);

                case 1:
                    return this.is2ndASB(dbByte);

                case 2:
                    return this.is3rdASB(dbByte);

                case 3:
                    return this.is4thASB(dbByte);

                default:
                    return false;
            }
        }

        public virtual void dataEnqueue(byte[] readByteArray)
        {
            int ReadLength = 0;

            if (readByteArray != null)
            {
                MPosDebug.WriteLine("MPosDataParser dataEnqueue : readByteArray.Length = " + readByteArray.Length);
            }

            // ReadLength advances only when a byte is consumed; when a partial match breaks, it
            // stays put so that the same byte is tested again.
            for (; ReadLength < readByteArray.Length; )
            {
                if (compareASB(readByteArray[ReadLength], _statusIdxToCompare))
                {
                    _dbAsBSave[_statusIdxToCompare++] = readByteArray[ReadLength];
                    _dbASBTemp[_tempDataIdx++] = readByteArray[ReadLength++];

                    MPosDebug.WriteLine("MPosDataParser dataEnqueue : (1) _tempDataIdx = " + _tempDataIdx + ", _statusIdxToCompare = " + _statusIdxToCompare);
                }
                else
                {
                    // Example: for 16, 1, 5, the bytes 16 and 1 match positions 0 and 1, but 5
                    // fails position 2. So 16 and 1 are flushed as data, then 5 is re-tested at
                    // position 0, fails, and follows them, giving _dataQueue 16, 1, 5 in order.
                    if (_statusIdxToCompare > 0)
                    {
                        for (int ic = 0; ic < _tempDataIdx; ic++)
                        {
                            MPosDebug.WriteLine("MPosDataParser dataEnqueue : (1) ic = " + ic);

                            _tempDataQueue.Enqueue(_dbASBTemp[ic]);
                        }

                        _statusIdxToCompare = 0;
                        _tempDataIdx = 0;
                        _nRepeatCount = 4;

                        MPosDebug.WriteLine("MPosDataParser dataEnqueue : continue ");
                        // Skips the transfer to _dataQueue for this pass; the next pass always
                        // follows because ReadLength was not advanced, and it moves the flushed
                        // bytes.
                        continue;
                    }
                    else
                    {
                        MPosDebug.WriteLine("MPosDataParser dataEnqueue : _tempDataQueue.Enqueue, readByteArray[" + ReadLength + "] = " + readByteArray[ReadLength].ToString("X2"));

                        // No candidate is open, so a byte that does not match position 0 is data
                        // at once.
                        _tempDataQueue.Enqueue(readByteArray[ReadLength++]);
                    }
                }

                if (_statusIdxToCompare != 0 && _statusIdxToCompare != _tempDataIdx)
                {
                    MPosDebug.WriteLine("MPosDataParser dataEnqueue : (2) _tempDataIdx = " + _tempDataIdx + ", _statusIdxToCompare = " + _statusIdxToCompare);

                    for (int iz = 0; iz < _tempDataIdx; iz++)
                    {
                        MPosDebug.WriteLine("MPosDataParser dataEnqueue : (2) ic = " + iz);

                        _tempDataQueue.Enqueue(_dbASBTemp[iz]);
                    }

                    _statusIdxToCompare = 0;
                    _tempDataIdx = 0;
                    _nRepeatCount = 4;
                }

                // A completed status is never copied to data: only _dbAsBSave is queued, and the
                // bytes in _dbASBTemp are abandoned by resetting its index.
                if (_statusIdxToCompare == 4)
                {
                    MPosDebug.WriteLine("MPosDataParser dataEnqueue : _statusIdxToCompare = 4");

                    _tempDataIdx = 0;
                    _nRepeatCount = 4;
                    _statusIdxToCompare = 0;

                    // Example: with 16 bytes (four statuses) queued, the queue is cleared before
                    // the new four are added; with 12 it is not cleared, so it can reach 16 bytes.
                    if (_statusQueue.Count() > MaxStack)
                    {
                        MPosDebug.WriteLine("MPosDataParser dataEnqueue : _statusQueue.clear()");

                        _statusQueue.Clear();
                    }

                    for (int iy = 0; iy < 4; iy++)
                    {
                        MPosDebug.WriteLine("MPosDataParser dataEnqueue : (3) ic = " + iy);

                        _statusQueue.Enqueue(_dbAsBSave[iy]);
                    }

                    // The hex text of the status is built only for the log line.
                    string hexaString = _dbAsBSave.Select(d => d.ToString("X2")).Aggregate((current, next) => current + " " + next);
                    
                    MPosDebug.WriteLine("MPosDataParser dataEnqueue : _statusQueue Count = " + _statusQueue.Count + ", hexaString = " + hexaString);

                    if (_StatusDataEnQueueEvent != null)
                    {
                        _StatusDataEnQueueEvent(_DeviceId);
                    }
                }

                if (_statusIdxToCompare != 0)
                {
                    MPosDebug.WriteLine("MPosDataParser dataEnqueue : _statusIdxToCompare != 0,  _nRepeatCount = " + _nRepeatCount);

                    if (_nRepeatCount == 0)
                    {
                        _statusIdxToCompare = 0;
                        _nRepeatCount = 4;
                    }
                    else
                    {
                        _nRepeatCount--;
                    }
                }

                // Moves staged bytes in order. Bytes of an open candidate stay in _dbASBTemp and
                // reach _dataQueue only if the match fails, so a status straddling two calls is
                // not passed on as data.
                while (_tempDataQueue.Count() > 0)
                {
                    _dataQueue.Enqueue(_tempDataQueue.Dequeue());
                }

                _tempDataQueue.Clear();
            }

            MPosDebug.WriteLine("MPosDataParser dataEnqueue : _dataQueue.Count = " + _dataQueue.Count + " _statusQueue.Count = " + _statusQueue.Count);

            // Raised once per call whenever _dataQueue holds bytes, including bytes left over from
            // earlier calls that were never dequeued.
            if (_dataQueue.Count() > 0)
            {
                if (_NormalDataEnQueueEvent != null)
                {
                    _NormalDataEnQueueEvent(_DeviceId);
                }
            }
        }
    }
}
