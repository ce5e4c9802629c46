// Stand-in for the phone's platform under Xamarin.Forms (the Android head): one main thread
// that runs, in order, what is handed to it, the timers' callbacks and the app's async
// continuations. Nothing is drawn: Screen shows the pages as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SmartSensor.Phone
{
    public class HeadlessPlatform : IPlatformServices
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly List<(DateTime Due, TimeSpan Interval, Func<bool> Callback)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        private TimeSpan skipped;
        private Thread mainThread;

        /// <summary>
        /// Raised on the main thread each time it has run all that was handed to it.
        /// </summary>
        public event Action Idle;

        /// <summary>
        /// Raised with each address the app asks the phone to open.
        /// </summary>
        public event Action<Uri> UriOpened;

        public string RuntimePlatform => Device.Android;

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Runs the main thread on the calling thread until the queue is completed.
        /// </summary>
        public void Run()
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            using (new Timer(_ => RunDueTimers(), null, 20, 20))
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                        if (queue.Count == 0)
                        {
                            Idle?.Invoke();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("Unhandled on the main thread: " + ex);
                    }
                }
            }
        }

        public void Stop()
        {
            queue.CompleteAdding();
        }

        /// <summary>
        /// Moves the timers' clock on, as if that much time had passed, and returns when the
        /// timers that fell due have run. Not for the main thread.
        /// </summary>
        public void SkipTime(TimeSpan time)
        {
            using (CountdownEvent ran = new CountdownEvent(1))
            {
                lock (timers)
                {
                    skipped += time;
                    QueueDueTimers(ran);
                }
                ran.Signal();
                ran.Wait();
            }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            if (!queue.IsAddingCompleted)
            {
                queue.Add(action);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (timers)
            {
                timers.Add((DateTime.UtcNow + skipped + interval, interval, callback));
            }
        }

        private void RunDueTimers()
        {
            lock (timers)
            {
                QueueDueTimers(null);
            }
        }

        /// <summary>
        /// Hands the timers that are due to the main thread; a timer whose callback returns true
        /// starts again. Each that has run signals ran, when given.
        /// </summary>
        private void QueueDueTimers(CountdownEvent ran)
        {
            DateTime now = DateTime.UtcNow + skipped;
            foreach (var timer in timers.FindAll(t => t.Due <= now))
            {
                timers.Remove(timer);
                ran?.AddCount();
                BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (timer.Callback())
                        {
                            StartTimer(timer.Interval, timer.Callback);
                        }
                    }
                    finally
                    {
                        ran?.Signal();
                    }
                });
            }
        }

        public void OpenUriAction(Uri uri)
        {
            UriOpened?.Invoke(uri);
        }

        public Ticker CreateTicker()
        {
            throw new NotSupportedException("Nothing is animated on this phone.");
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            return size == NamedSize.Large ? 22 : size == NamedSize.Small || size == NamedSize.Micro ? 12 : 14;
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return await new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("No isolated storage on this phone.");
        }

        public void QuitApplication()
        {
            Stop();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(100, 20));
        }
    }
}
