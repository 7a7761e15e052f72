using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests.Rave
{
    /// <summary>
    /// Makes the test's thread a UI thread, as Rave's dispatcher does for its own: work that other
    /// threads post to it runs on it while RunUntil waits, between the windows' messages. (Mono's
    /// Windows Forms context posts to the thread that first used it, which may be another test's.)
    /// </summary>
    public sealed class UiThreadContext : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<Action> m_Posted = new BlockingCollection<Action>();
        private readonly SynchronizationContext m_Previous = Current;

        public UiThreadContext()
        {
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            m_Posted.Add(() => callback(state));
        }

        /// <summary>
        /// Runs the posted work and the windows' messages until done, for at most half a minute.
        /// </summary>
        public void RunUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end)
            {
                Action posted;
                if (m_Posted.TryTake(out posted, 10))
                {
                    posted();
                }
                Application.DoEvents();
            }
            Assert.True(done());
        }

        public void Dispose()
        {
            SetSynchronizationContext(m_Previous);
        }
    }
}
