// Stand-in for the Windows Runtime's Windows.Foundation: the asynchronous operation types
// (IAsyncAction, IAsyncOperation, IAsyncOperationWithProgress) and Size, plus the AsTask
// extensions of System.WindowsRuntimeSystemExtensions. An operation runs as a .NET Task that
// starts at once; Cancel (or the token given to AsTask) cancels the token the work runs with.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public interface IAsyncAction
    {
        TaskAwaiter GetAwaiter();

        void Cancel();
    }

    public interface IAsyncOperation<TResult>
    {
        TaskAwaiter<TResult> GetAwaiter();

        void Cancel();
    }

    public interface IAsyncOperationWithProgress<TResult, TProgress>
    {
        TaskAwaiter<TResult> GetAwaiter();

        void Cancel();
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    /// <summary>
    /// The one implementation of the three operation interfaces: the work gets the token that
    /// Cancel cancels.
    /// </summary>
    internal sealed class AsyncInfo<TResult, TProgress> : IAsyncAction, IAsyncOperation<TResult>, IAsyncOperationWithProgress<TResult, TProgress>
    {
        readonly CancellationTokenSource _Cts = new CancellationTokenSource();

        internal readonly Task<TResult> _Task;

        internal AsyncInfo(Func<CancellationToken, Task<TResult>> work)
        {
            _Task = Task.Run(() => work(_Cts.Token));
        }

        public void Cancel()
        {
            _Cts.Cancel();
        }

        TaskAwaiter IAsyncAction.GetAwaiter()
        {
            return ((Task)_Task).GetAwaiter();
        }

        public TaskAwaiter<TResult> GetAwaiter()
        {
            return _Task.GetAwaiter();
        }

        internal Task<TResult> asTask(CancellationToken cancellationToken)
        {
            if (cancellationToken.CanBeCanceled)
            {
                CancellationTokenRegistration registration = cancellationToken.Register(Cancel);
                _Task.ContinueWith(t => registration.Dispose(), TaskScheduler.Default);
            }
            return _Task;
        }
    }

    internal static class AsyncInfo
    {
        internal static IAsyncAction Run(Func<CancellationToken, Task> work)
        {
            return new AsyncInfo<bool, uint>(async token =>
            {
                await work(token);
                return true;
            });
        }

        internal static IAsyncOperation<TResult> Run<TResult>(Func<CancellationToken, Task<TResult>> work)
        {
            return new AsyncInfo<TResult, uint>(work);
        }

        internal static IAsyncOperationWithProgress<TResult, uint> RunWithProgress<TResult>(Func<CancellationToken, Task<TResult>> work)
        {
            return new AsyncInfo<TResult, uint>(work);
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task AsTask(this IAsyncAction source)
        {
            return AsTask(source, CancellationToken.None);
        }

        public static Task AsTask(this IAsyncAction source, CancellationToken cancellationToken)
        {
            // Only operations made by AsyncInfo in these stubs can be cast here; any other
            // IAsyncAction gives InvalidCastException, unlike the library's AsTask, which wraps
            // any implementation.
            return ((AsyncInfo<bool, uint>)source).asTask(cancellationToken);
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return AsTask(source, CancellationToken.None);
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken)
        {
            return ((AsyncInfo<TResult, uint>)source).asTask(cancellationToken);
        }

        public static Task<TResult> AsTask<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source)
        {
            return AsTask(source, CancellationToken.None);
        }

        public static Task<TResult> AsTask<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source, CancellationToken cancellationToken)
        {
            // The cast also needs TProgress to be uint, as every AsyncInfo built by the Run
            // methods has; any other progress type throws InvalidCastException here, where the
            // library's AsTask takes any.
            return ((AsyncInfo<TResult, TProgress>)source).asTask(cancellationToken);
        }
    }
}
