/*
 * Pauses and resumes asynchronous work. PauseTask holds a TaskCompletionSource while paused, and
 * PauseToken gives workers a Task to await that finishes when the pause is lifted.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Belvenix.Utils
{
    #region[*]Events...
    public class PauseTask
    {
        public bool IsPaused
        {
            get { return m_paused != null; }
            set
            {
                if (value)
                {
                    // Installs a new source only when none is set, so repeated pauses keep the one
                    // that waiters already hold.
                    Interlocked.CompareExchange(ref m_paused, new TaskCompletionSource<bool>(), null);
                }
                else
                {
                    // Atomically takes out the current source and completes it, releasing every
                    // awaiter. If another thread swapped the source meanwhile, the loop retries;
                    // if nothing is paused, it returns at once.
                    while (true)
                    {
                        var tcs = m_paused;
                        if (tcs == null) return;
                        if (Interlocked.CompareExchange(ref m_paused, null, tcs) == tcs)
                        {
                            tcs.SetResult(true);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new struct on each read, each one wrapping this PauseTask.
        /// </summary>
        public PauseToken Token { get { return new PauseToken(this); } }

        internal Task WaitWhilePausedAsync()
        {
            var cur = m_paused;
            return cur != null ? cur.Task : s_completedTask;
        }

        internal static readonly Task s_completedTask = Task.FromResult(true);
        volatile TaskCompletionSource<bool> m_paused;
    }

    public struct PauseToken
    {
        /// <summary>
        /// A default PauseToken has no source, so it never reports paused.
        /// </summary>
        public bool IsPaused { get { return m_source != null && m_source.IsPaused; } }

        public Task WaitWhilePausedAsync()
        {
            return IsPaused ? m_source.WaitWhilePausedAsync() : PauseTask.s_completedTask;
        }

        internal PauseToken(PauseTask source) { m_source = source; }
        readonly PauseTask m_source;
    }

    #endregion
}
