// Stand-in for the Windows Runtime's Windows.Storage: StorageFile, StorageFolder and
// ApplicationData over System.IO. The app's temporary folder is the process's temp directory;
// ms-appx:/// names the application's own directory, ms-appdata:///temp/ the temporary folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read = 0,
        ReadWrite = 1,
    }

    public enum CreationCollisionOption
    {
        ReplaceExisting = 1,
    }

    public sealed class StorageFile
    {
        StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>A missing file throws FileNotFoundException (HResult 0x80070002).</summary>
        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return AsyncInfo.Run(token => Task.FromResult(existing(path)));
        }

        public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri)
        {
            return AsyncInfo.Run(token => Task.FromResult(existing(pathFromApplicationUri(uri))));
        }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            return AsyncInfo.Run(token =>
            {
                FileStream stream = accessMode == FileAccessMode.Read
                    ? new FileStream(Path, FileMode.Open, FileAccess.Read)
                    : new FileStream(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                return Task.FromResult<IRandomAccessStream>(new DotNetRandomAccessStream(stream, ""));
            });
        }

        public IAsyncAction DeleteAsync()
        {
            return AsyncInfo.Run(token =>
            {
                // A file that is already gone is no error here, since File.Delete does not throw
                // for it, whereas Windows throws FileNotFoundException.
                File.Delete(Path);
                return Task.CompletedTask;
            });
        }

        internal static StorageFile create(string path)
        {
            return new StorageFile(path);
        }

        static StorageFile existing(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            }
            // A relative path is resolved against the current directory here, whereas Windows
            // rejects a path that is not absolute with ArgumentException.
            return new StorageFile(System.IO.Path.GetFullPath(path));
        }

        internal static string pathFromApplicationUri(Uri uri)
        {
            string relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            switch (uri.Scheme)
            {
                case "ms-appx":
                case "ms-appx-web":
                    return System.IO.Path.Combine(AppContext.BaseDirectory, relative);
                case "ms-appdata":
                    if (relative.StartsWith("temp/"))
                    {
                        return System.IO.Path.Combine(ApplicationData.Current.TemporaryFolder.Path, relative.Substring("temp/".Length));
                    }
                    break;
            }
            throw new ArgumentException("The URI is not an application URI: " + uri, nameof(uri));
        }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return AsyncInfo.Run(token =>
            {
                string path = System.IO.Path.Combine(Path, desiredName);
                File.Create(path).Dispose();
                return Task.FromResult(StorageFile.create(path));
            });
        }
    }

    public sealed class ApplicationData
    {
        ApplicationData()
        {
            TemporaryFolder = new StorageFolder(System.IO.Path.GetTempPath());
        }

        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder TemporaryFolder { get; }
    }
}
