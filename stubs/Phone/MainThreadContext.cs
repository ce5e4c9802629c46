// Stand-in phone: sends the app's async continuations back to the main thread.
using System.Threading;

namespace SmartSensor.Phone
{
    public class MainThreadContext : SynchronizationContext
    {
        private readonly HeadlessPlatform platform;

        public MainThreadContext(HeadlessPlatform platform)
        {
            this.platform = platform;
        }

        /// <summary>
        /// Posts made after Stop are dropped, whereas the base SynchronizationContext runs every
        /// post on the thread pool.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state)
        {
            platform.BeginInvokeOnMainThread(() => callback(state));
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (!platform.IsInvokeRequired)
            {
                callback(state);
                return;
            }
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                platform.BeginInvokeOnMainThread(() =>
                {
                    callback(state);
                    done.Set();
                });
                done.Wait();
            }
        }
    }
}
