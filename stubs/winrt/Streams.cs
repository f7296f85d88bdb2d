// Stand-in for the Windows Runtime's Windows.Storage.Streams (buffers, input/output and random
// access streams, DataReader, DataWriter, InMemoryRandomAccessStream, RandomAccessStreamReference)
// and for System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.
// Random access streams hand on to a System.IO.Stream (MemoryStream or FileStream); the socket
// streams are in Networking.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }

        uint Length { get; set; }
    }

    public sealed class Buffer : IBuffer
    {
        internal readonly byte[] _Data;

        uint _Length;

        public Buffer(uint capacity)
        {
            _Data = new byte[capacity];
        }

        /// <summary>A buffer over the given bytes (not a copy), its length the array's.</summary>
        internal Buffer(byte[] data)
        {
            _Data = data;
            _Length = (uint)data.Length;
        }

        public uint Capacity
        {
            get { return (uint)_Data.Length; }
        }

        public uint Length
        {
            get { return _Length; }
            set
            {
                if (value > Capacity)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                _Length = value;
            }
        }
    }

    [Flags]
    public enum InputStreamOptions : uint
    {
        None = 0,
        Partial = 1,
        ReadAhead = 2,
    }

    public interface IInputStream : IDisposable
    {
        IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
    }

    public interface IOutputStream : IDisposable
    {
        IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer);

        IAsyncOperation<bool> FlushAsync();
    }

    public interface IRandomAccessStream : IInputStream, IOutputStream
    {
        ulong Size { get; }

        ulong Position { get; }

        void Seek(ulong position);

        IInputStream GetInputStreamAt(ulong position);
    }

    public interface IRandomAccessStreamWithContentType : IRandomAccessStream
    {
        string ContentType { get; }
    }

    /// <summary>
    /// A random access stream over a .NET stream. Each view (the stream itself and each
    /// GetInputStreamAt) keeps its own position over the shared data.
    /// </summary>
    internal sealed class DotNetRandomAccessStream : IRandomAccessStreamWithContentType
    {
        readonly Stream _Stream;

        readonly bool _OwnsStream;

        long _Position;

        internal DotNetRandomAccessStream(Stream stream, string contentType, long position = 0, bool ownsStream = true)
        {
            _Stream = stream;
            ContentType = contentType;
            _Position = position;
            _OwnsStream = ownsStream;
        }

        public string ContentType { get; }

        public ulong Size
        {
            get { return (ulong)_Stream.Length; }
        }

        public ulong Position
        {
            get { return (ulong)_Position; }
        }

        public void Seek(ulong position)
        {
            _Position = (long)position;
        }

        public IInputStream GetInputStreamAt(ulong position)
        {
            return new DotNetRandomAccessStream(_Stream, ContentType, (long)position, false);
        }

        public IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            Buffer target = (Buffer)buffer;
            if (count > target.Capacity)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            return AsyncInfo.RunWithProgress<IBuffer>(async token =>
            {
                int total = 0;
                while (total < count)
                {
                    _Stream.Position = _Position;
                    int read = await _Stream.ReadAsync(target._Data, total, (int)count - total, token);
                    _Position += read;
                    total += read;
                    if (read == 0 || (options & InputStreamOptions.Partial) != 0)
                    {
                        break;
                    }
                }
                target.Length = (uint)total;
                return target;
            });
        }

        public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer)
        {
            Buffer source = (Buffer)buffer;
            return AsyncInfo.RunWithProgress(async token =>
            {
                _Stream.Position = _Position;
                await _Stream.WriteAsync(source._Data, 0, (int)source.Length, token);
                _Position += source.Length;
                return source.Length;
            });
        }

        public IAsyncOperation<bool> FlushAsync()
        {
            return AsyncInfo.Run(async token =>
            {
                await _Stream.FlushAsync(token);
                return true;
            });
        }

        public void Dispose()
        {
            if (_OwnsStream)
            {
                _Stream.Dispose();
            }
        }
    }

    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        readonly DotNetRandomAccessStream _Stream = new DotNetRandomAccessStream(new MemoryStream(), "");

        public ulong Size
        {
            get { return _Stream.Size; }
        }

        public ulong Position
        {
            get { return _Stream.Position; }
        }

        public void Seek(ulong position)
        {
            _Stream.Seek(position);
        }

        public IInputStream GetInputStreamAt(ulong position)
        {
            return _Stream.GetInputStreamAt(position);
        }

        public IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            return _Stream.ReadAsync(buffer, count, options);
        }

        public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer)
        {
            return _Stream.WriteAsync(buffer);
        }

        public IAsyncOperation<bool> FlushAsync()
        {
            return _Stream.FlushAsync();
        }

        public void Dispose()
        {
            _Stream.Dispose();
        }
    }

    /// <summary>Opens file:// and ms-appx/ms-appdata URIs over System.IO.</summary>
    public sealed class RandomAccessStreamReference
    {
        readonly Uri _Uri;

        RandomAccessStreamReference(Uri uri)
        {
            _Uri = uri;
        }

        public static RandomAccessStreamReference CreateFromUri(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            return new RandomAccessStreamReference(uri);
        }

        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            return AsyncInfo.Run<IRandomAccessStreamWithContentType>(token =>
            {
                // Only file, ms-appx, ms-appx-web and ms-appdata temp URIs open here; an http or
                // https URI, which Windows fetches, fails with ArgumentException when the
                // operation is awaited.
                string path = _Uri.IsFile ? _Uri.LocalPath : StorageFile.pathFromApplicationUri(_Uri);
                string contentType;
                switch (Path.GetExtension(path).ToLowerInvariant())
                {
                    case ".png": contentType = "image/png"; break;
                    case ".jpg":
                    case ".jpeg": contentType = "image/jpeg"; break;
                    case ".gif": contentType = "image/gif"; break;
                    case ".bmp": contentType = "image/bmp"; break;
                    default: contentType = "application/octet-stream"; break;
                }
                FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                return Task.FromResult<IRandomAccessStreamWithContentType>(new DotNetRandomAccessStream(stream, contentType));
            });
        }
    }

    public sealed class DataReader : IDisposable
    {
        IInputStream _Stream;

        readonly Queue<byte> _Loaded = new Queue<byte>();

        public DataReader(IInputStream inputStream)
        {
            _Stream = inputStream ?? throw new ArgumentNullException(nameof(inputStream));
        }

        public InputStreamOptions InputStreamOptions { get; set; }

        /// <summary>
        /// Loads up to count bytes from the stream: with Partial it ends as soon as some bytes
        /// came, otherwise when count bytes came or the stream ended. Returns the bytes loaded.
        /// </summary>
        public IAsyncOperation<uint> LoadAsync(uint count)
        {
            IInputStream stream = _Stream ?? throw new ObjectDisposedException(nameof(DataReader));
            InputStreamOptions options = InputStreamOptions;
            return AsyncInfo.Run(async token =>
            {
                uint loaded = 0;
                while (loaded < count)
                {
                    IBuffer buffer = await stream.ReadAsync(new Buffer(count - loaded), count - loaded, options).AsTask(token);
                    byte[] data = ((Buffer)buffer)._Data;
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        _Loaded.Enqueue(data[i]);
                    }
                    loaded += buffer.Length;
                    if (buffer.Length == 0 || (options & InputStreamOptions.Partial) != 0)
                    {
                        break;
                    }
                }
                return loaded;
            });
        }

        public void ReadBytes(byte[] value)
        {
            if (value.Length > _Loaded.Count)
            {
                throw new InvalidOperationException("The operation attempted to access data outside the valid range");
            }
            for (int i = 0; i < value.Length; i++)
            {
                value[i] = _Loaded.Dequeue();
            }
        }

        public IInputStream DetachStream()
        {
            IInputStream stream = _Stream;
            _Stream = null;
            return stream;
        }

        /// <summary>Closes the stream unless it was detached.</summary>
        public void Dispose()
        {
            DetachStream()?.Dispose();
        }
    }

    public sealed class DataWriter : IDisposable
    {
        IOutputStream _Stream;

        readonly List<byte> _Pending = new List<byte>();

        public DataWriter(IOutputStream outputStream)
        {
            _Stream = outputStream ?? throw new ArgumentNullException(nameof(outputStream));
        }

        public void WriteBytes(byte[] value)
        {
            _Pending.AddRange(value);
        }

        /// <summary>Writes the bytes written so far to the stream; returns how many.</summary>
        public IAsyncOperation<uint> StoreAsync()
        {
            IOutputStream stream = _Stream ?? throw new ObjectDisposedException(nameof(DataWriter));
            Buffer buffer = new Buffer(_Pending.ToArray());
            _Pending.Clear();
            return AsyncInfo.Run(token => stream.WriteAsync(buffer).AsTask(token));
        }

        public IAsyncOperation<bool> FlushAsync()
        {
            IOutputStream stream = _Stream ?? throw new ObjectDisposedException(nameof(DataWriter));
            return stream.FlushAsync();
        }

        public IOutputStream DetachStream()
        {
            IOutputStream stream = _Stream;
            _Stream = null;
            return stream;
        }

        /// <summary>Closes the stream unless it was detached.</summary>
        public void Dispose()
        {
            DetachStream()?.Dispose();
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static byte[] ToArray(this IBuffer source)
        {
            byte[] result = new byte[source.Length];
            // Only buffers of the Buffer class above work here; any other IBuffer throws
            // InvalidCastException, unlike the library's ToArray.
            Array.Copy(((global::Windows.Storage.Streams.Buffer)source)._Data, result, result.Length);
            return result;
        }

        /// <summary>Copies the bytes into the buffer (for example a WriteableBitmap's PixelBuffer).</summary>
        public static void CopyTo(this byte[] source, IBuffer destination)
        {
            global::Windows.Storage.Streams.Buffer target = (global::Windows.Storage.Streams.Buffer)destination;
            Array.Copy(source, target._Data, source.Length);
            if (target.Length < source.Length)
            {
                target.Length = (uint)source.Length;
            }
        }
    }
}
