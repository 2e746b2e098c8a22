// Stand-in for the phone platform's services (what a platform head hands Xamarin.Forms): the main
// thread, named sizes and system resources: only what the app's pages reach.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    class PlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        readonly MainThread mainThread;

        public PlatformServices(MainThread mainThread)
        {
            this.mainThread = mainThread;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread.Thread;

        /// <summary>
        /// Always Light here, while a real platform reports the device's theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// The tests never see "iOS" or "Android" here, so code that branches on
        /// Device.RuntimePlatform takes neither branch.
        /// </summary>
        public string RuntimePlatform => "Phone";

        public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// These are fixed sizes whatever the element type or device settings, unlike a real
        /// platform.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Large => 22,
            _ => 16,
        };

        // Not reached by the app's pages.
        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Color GetNamedColor(string name) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        /// <summary>
        /// Device.StartTimer throws here instead of running the callback at each interval.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The phone's main (UI) thread: runs what is posted to it in order, as its synchronization
    /// context.
    /// </summary>
    class MainThread : SynchronizationContext
    {
        readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new System.Collections.Concurrent.BlockingCollection<Action>();

        public MainThread()
        {
            Thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Unhandled on the main thread: " + e);
                    }
                }
            }) { IsBackground = true };
            Thread.Start();
        }

        public Thread Thread { get; }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        /// <summary>
        /// Runs the function on the main thread and returns its result.
        /// </summary>
        public T Invoke<T>(Func<T> function)
        {
            var result = new TaskCompletionSource<T>();
            Post(_ =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            }, null);
            return result.Task.GetAwaiter().GetResult();
        }
    }
}
