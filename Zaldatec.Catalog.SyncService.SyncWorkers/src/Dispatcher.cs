/*
 * Runs each dispatched action at once on the calling thread. Waiting therefore always reports
 * completion, and Abort has nothing to stop.
 */
using System;

namespace Zaldatec.Catalog.SyncService.SyncWorkers
{
    public class Dispatcher : IDispatcher
    {
        public void Dispatch(Action action)
        {
            action();
        }

        public bool WaitAll()
        {
            return true;
        }

        public bool WaitAll(TimeSpan timeout)
        {
            return true;
        }

        public void Abort()
        {
        }
    }
}
