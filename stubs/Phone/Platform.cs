// Stand-in for the Xamarin.Forms Android/iOS platform services (Forms.Init's Device.PlatformServices, the system
// resources and the UI thread with its message loop).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private int _operations;

        public Thread Thread { get; } = Thread.CurrentThread;

        public int Queued => _queue.Count;

        public int Operations => Volatile.Read(ref _operations);

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        public override SynchronizationContext CreateCopy() => this;

        public bool RunOne(int timeoutMs)
        {
            if (!_queue.TryTake(out var work, timeoutMs))
                return false;
            try
            {
                work.Item1(work.Item2);
            }
            catch (Exception e)
            {
                Console.WriteLine($"[crash] {e.GetType().Name}: {e.Message}");
                Console.Error.WriteLine(e);
            }
            return true;
        }
    }

    public class PlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        private readonly UiThread _ui;

        public PlatformServices(UiThread ui, string platform)
        {
            _ui = ui;
            RuntimePlatform = platform;
        }

        public string RuntimePlatform { get; }

        public bool IsInvokeRequired => Thread.CurrentThread != _ui.Thread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new UiTicker(_ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        /// <summary>
        /// Android and iOS derive named sizes from their fonts and settings; here they are fixed
        /// (Micro 10, Small 12, Medium 16, Large 20, others 14), and GetNativeSize always reports
        /// 100 by 20 without measuring anything.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size == NamedSize.Micro ? 10 : size == NamedSize.Small ? 12 : size == NamedSize.Medium ? 16 : size == NamedSize.Large ? 20 : 14;

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Here loading a stream and opening app storage both throw NotSupportedException, where
        /// the platforms fetch the URI and return isolated storage.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Console.WriteLine($"browser: {uri.AbsoluteUri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _ui.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 20));

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        private class UiTicker : Ticker
        {
            private readonly UiThread _ui;
            private Timer _timer;

            public UiTicker(UiThread ui) => _ui = ui;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => _ui.Post(__ => SendSignals(), null), null, 16, 16);

            protected override void DisableTimer() => _timer?.Dispose();
        }
    }
}
