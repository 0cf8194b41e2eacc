using System;

namespace Zaldatec.Catalog.SyncService.SyncWorkers
{
    /// <summary>
    /// Dispatches actions to multiple threads
    /// </summary>
    public interface IDispatcher
    {
        /// <summary>
        /// Dispatches an action to a thread
        /// </summary>
        void Dispatch(Action action);

        /// <summary>
        /// Waits for all pending queued actions to be completed
        /// </summary>
        bool WaitAll();

        /// <summary>
        /// Waits for all pending queued actions to be completed
        /// </summary>
        bool WaitAll(TimeSpan timeout);

        /// <summary>
        /// Cancels all queued actions and aborts still running worker threads
        /// </summary>
        void Abort();
    }
}
