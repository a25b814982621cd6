// Stand-in for WinRT's Windows.Foundation (Rect, Size, IAsyncAction, IAsyncOperation<T>) and the
// awaiters that System.Runtime.WindowsRuntime gave WP8 (System.WindowsRuntimeSystemExtensions)
// (phone platform stand-in).
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public partial struct Size
    {
        /// <summary>
        /// Supplies the value types and async interfaces that the camera stub returns, each async
        /// result being an already finished Task held by AsyncTask.
        /// </summary>
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public override string ToString() { return Width + "," + Height; }
    }

    public partial struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
        public override string ToString() { return X + "," + Y + "," + Width + "," + Height; }
    }

    public interface IAsyncAction { }

    public interface IAsyncOperation<TResult>
    {
        TResult GetResults();
    }

    /// <summary>A WinRT async action or operation backed by a Task.</summary>
    internal sealed class AsyncTask<TResult> : IAsyncAction, IAsyncOperation<TResult>
    {
        internal readonly Task<TResult> Task;
        internal AsyncTask(Task<TResult> task) { Task = task; }
        public TResult GetResults() { return Task.Result; }
        internal static AsyncTask<TResult> Done(TResult result) { return new AsyncTask<TResult>(System.Threading.Tasks.Task.FromResult(result)); }
    }
}

namespace System
{
    public static partial class WindowsRuntimeSystemExtensions
    {
        /// <summary>
        /// Only an AsyncTask&lt;bool&gt; converts here, and any other source throws
        /// InvalidCastException, unlike the platform, which wraps any IAsyncAction.
        /// </summary>
        public static Task AsTask(this IAsyncAction source) { return ((AsyncTask<bool>)source).Task; }
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) { return ((AsyncTask<TResult>)source).Task; }
        public static TaskAwaiter GetAwaiter(this IAsyncAction source) { return source.AsTask().GetAwaiter(); }
        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) { return source.AsTask().GetAwaiter(); }
    }
}
