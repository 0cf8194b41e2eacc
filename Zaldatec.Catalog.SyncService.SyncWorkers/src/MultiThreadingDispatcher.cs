/*
 * Runs dispatched actions on thread-pool threads, keeping at most a fixed number in flight (ten by
 * default) and queuing the rest in arrival order. Each queued item has a ManualResetEvent in
 * waitHandles. Once running, an item registers a callback that aborts its thread. When an item
 * finishes, it removes its event and callback and starts the oldest pending action. The shared
 * lists are changed under syncLock through ExecSynced. WaitAll blocks until no handles remain or a
 * deadline passes, and Abort drops the queue and aborts running threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using static Zaldatec.Catalog.Statics;

namespace Zaldatec.Catalog.SyncService.SyncWorkers
{
    public class MultiThreadingDispatcher : IDispatcher
    {
        /// <summary>
        /// Caps the number of items queued to the pool and not yet finished; further actions wait
        /// in pendingActions.
        /// </summary>
        private readonly int maxConcurrentThreads;
        private readonly ILogger logger;

        public MultiThreadingDispatcher(ILogger logger)
            : this(10, logger)
        {
        }

        /// <summary>
        /// Per-item data handed to the pool thread: the action, the event set when it ends, its
        /// abort callback, and the delegate that registers that callback.
        /// </summary>
        private class WorkerThreadState
        {
            public Action Action { get; set; }

            public ManualResetEvent WaitHandle { get; set; }

            public Action ThreadAbortAction { get; set; }

            public Action<Action> RegisterThreadAbort { get; set; }
        }

        /// <summary>
        /// Holds one event per item accepted by the pool and not yet finished. Its count is what
        /// the concurrency limit is checked against.
        /// </summary>
        private readonly List<WaitHandle> waitHandles = new List<WaitHandle>();

        /// <summary>
        /// Holds actions waiting for a free slot, oldest first.
        /// </summary>
        private readonly List<Action> pendingActions = new List<Action>();

        /// <summary>
        /// An item appears here only after its pool thread has started running it.
        /// </summary>
        private readonly List<Action> threadAbortActions = new List<Action>();

        private readonly object syncLock = new object();

        public MultiThreadingDispatcher(int maxConcurrentThreads, ILogger logger)
        {
            this.maxConcurrentThreads = maxConcurrentThreads;
            this.logger = logger;
        }

        public void Dispatch(Action action)
        {
            ExecSynced(() => DispatchInternal(action));
        }

        public bool WaitAll()
        {
            logger.LogDebug(string.Format("Waiting for {0} handles and {1} pending actions", waitHandles.Count, pendingActions.Count));
            // DateTime.MaxValue means no deadline. The private overload turns the resulting huge
            // remainder into an infinite wait.
            return WaitAll(DateTime.MaxValue);
        }

        public bool WaitAll(TimeSpan timeout)
        {
            logger.LogDebug(string.Format("Waiting for {0} handles and {1} pending actions", waitHandles.Count, pendingActions.Count));
            // The deadline is fixed once, so the timeout bounds the whole wait across all handles,
            // not each handle separately.
            return WaitAll(DateTime.Now + timeout);
        }

        public void Abort()
        {
            // The abort callbacks are copied out under the lock and invoked after it is released.
            // This way the aborted threads' finally blocks, which take syncLock, are not held up.
            var threadAborts = new List<Action>();

            ExecSynced(() =>
            {
                logger.LogDebug(string.Format(">>> Aborting {0} handles and {1} pending actions", waitHandles.Count, pendingActions.Count));

                pendingActions.Clear();

                threadAborts.AddRange(threadAbortActions);

                threadAbortActions.Clear();

                // Clearing the handles lets a later WaitAll return at once. When aborted items
                // finish, their Remove calls simply find nothing.
                waitHandles.Clear();
            });

            threadAborts.ForEach(a => a());
        }

        private void DispatchInternal(Action action)
        {
            // With the default limit of 10, an eleventh call made while ten items are unfinished
            // goes to pendingActions instead of the pool.
            if (waitHandles.Count >= maxConcurrentThreads)
            {
                pendingActions.Add(action);
                return;
            }

            // Lets the worker thread record its abort callback under the shared lock once it is
            // actually running.
            Action<Action> registerThreadAbortAction = a =>
            {
                ExecSynced(() =>
                {
                    threadAbortActions.Add(a);
                });
            };

            var state = new WorkerThreadState()
            {
                Action = action,
                WaitHandle = new ManualResetEvent(false),
                RegisterThreadAbort = registerThreadAbortAction,
            };

            // Only an item the pool accepted gets its handle tracked. A rejected action is logged
            // and not retried.
            if (!ThreadPool.QueueUserWorkItem(WorkerThreadAction, state))
            {
                logger.LogDebug(string.Format("!! >>> Failed to queue work item: {0} - {1}", action.Target, action.Method));
            }
            else
            {
                waitHandles.Add(state.WaitHandle);
            }
        }

        private void WorkerThreadAction(object state)
        {
            var threadState = state as WorkerThreadState;

            try
            {
                if (threadState == null)
                {
                    throw new ArgumentException("invalid argument");
                }

                var action = threadState.Action;

                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

                var thread = Thread.CurrentThread;

                // Captures this specific pool thread so Abort can stop it from another thread. The
                // same delegate instance is stored in the state so the finish callback can remove
                // it by reference.
                Action threadAbortAction = () => { thread.Abort(); };
                threadState.ThreadAbortAction = threadAbortAction;
                threadState.RegisterThreadAbort(threadAbortAction);

                action();
            }
            catch (ThreadAbortException)
            {
                // A ThreadAbortException is raised again at the end of this catch, but the finally
                // block still runs, so the event is set and the slot is freed.
                if (logger != null)
                {
                    logger.LogDebug("Thread aborted");
                }
                else
                {
                    Trace.WriteLine("Thread aborted");
                }
            }
            catch (Exception e)
            {
                // Any other exception from the action is logged and swallowed. This keeps it from
                // escaping the pool thread and lets the item's slot be released normally.
                if (logger != null)
                {
                    logger.LogError(e.Message);
                    logger.LogDebug(e.ToString());
                }
                else
                {
                    Trace.WriteLine(e.Message);
                }
            }
            finally
            {
                if (threadState.WaitHandle != null)
                {
                    threadState.WaitHandle.Set();
                }

                // This runs last for every item, whether it completed, failed or was aborted, so
                // that pending work can advance.
                WorkerThreadFinishedCallback(threadState);
            }
        }

        private void WorkerThreadFinishedCallback(WorkerThreadState state)
        {
            ExecSynced(() =>
            {
                // Both removals are by reference to the exact delegate and event created for this
                // item.
                threadAbortActions.Remove(state.ThreadAbortAction);
                waitHandles.Remove(state.WaitHandle);

                // Starts at most one pending action per finished item, always the oldest.
                // DispatchInternal runs while the lock is already held, which works because lock
                // is re-entrant on the same thread.
                if (waitHandles.Count < maxConcurrentThreads && pendingActions.Count > 0)
                {
                    var action = pendingActions[0];
                    pendingActions.Remove(action);
                    DispatchInternal(action);
                }
            });
        }

        /// <summary>
        /// Waits on the first tracked handle, then reads the list again, because finished items
        /// remove themselves and refills add new handles. Returns true once the list is empty, or
        /// false once the deadline has passed.
        /// </summary>
        private bool WaitAll(DateTime expiry)
        {
            Func<WaitHandle> getFirstHandle = () => ExecSynced(() => waitHandles.Count == 0
                ? null
                : waitHandles[0]);

            var waitHandle = getFirstHandle();

            while (waitHandle != null)
            {
                if (DateTime.Now > expiry)
                {
                    return false;
                }

                var remaining = expiry - DateTime.Now;
                // WaitOne accepts at most int.MaxValue milliseconds, so longer remainders, as with
                // the DateTime.MaxValue deadline, become an infinite wait. Negative remainders
                // become zero.
                if (remaining.TotalMilliseconds > int.MaxValue)
                {
                    remaining = Timeout.InfiniteTimeSpan;
                }
                else if (remaining < TimeSpan.Zero)
                {
                    remaining = TimeSpan.Zero;
                }

                // On a timeout the same handle is kept, and the next loop pass sees the expired
                // deadline and returns false.
                if (waitHandle.WaitOne(remaining))
                {
                    waitHandle = getFirstHandle();
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the code while holding syncLock; nested calls from the same thread re-enter the
        /// lock instead of blocking.
        /// </summary>
        private void ExecSynced(Action action)
        {
            lock (syncLock)
            {
                action();
            }
        }

        private T ExecSynced<T>(Func<T> action)
        {
            lock (syncLock)
            {
                return action();
            }
        }
    }
}
