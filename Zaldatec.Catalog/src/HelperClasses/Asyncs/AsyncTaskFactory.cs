/*
 * Wraps delegates in IAsyncTask objects that run on a thread-pool thread while the caller blocks
 * for the result. ContinueWith only composes a new delegate that calls the stored one and then the
 * continuation, so nothing runs until Execute. Each Execute call runs the whole composed delegate
 * afresh through CreateTask, which waits on a lock and pulse shared with the completion callback.
 */
namespace Zaldatec.Catalog.HelperClasses.Asyncs
{
    using System;

    public static class AsyncTaskFactory
    {
        public static IAsyncTask<object> Create(Action action)
        {
            Func<object> function = () =>
            {
                action();
                return new object();
            };

            // When executed, this task runs the wrapped action as a nested task and waits for it,
            // so its result is always null, and an exception from the action surfaces through the
            // inner Execute.
            return new AsyncTask<object>(() => { Create(function).Execute(); return null; });
        }

        public static IAsyncTask<T> Create<T>(Func<T> function)
        {
            return new AsyncTask<T>(function);
        }

        private class AsyncTask<T> : IAsyncTask<T>
        {
            private readonly Func<T> function;

            public AsyncTask(Func<T> function)
            {
                this.function = function;
            }

            public T Execute()
            {
                return CreateTask(this.function)();
            }

            public IAsyncTask<TNew> ContinueWith<TNew>(Func<T, TNew> continuationFunction)
            {
                // Execute on the returned task calls this.function and then the continuation in
                // sequence on one worker call.
                return new AsyncTask<TNew>(() =>
                    {
                        var result = this.function();
                        return continuationFunction(result);
                    });
            }

            public IAsyncTask<T> ContinueWith(Action<T> action)
            {
                return new AsyncTask<T>(() =>
                    {
                        var result = this.function();
                        action(result);
                        return result;
                    });
            }

            /// <summary>
            /// BeginInvoke starts the delegate at once; the returned closure blocks until the
            /// callback has stored the result or exception, then returns the result or rethrows the
            /// exception.
            /// </summary>
            private static Func<TResult> CreateTask<TResult>(Func<TResult> function)
            {
                var log = Statics.GetLogger();
                TResult result = default(TResult);
                bool completed = false;
                Exception operationException = null;
                var sync = new object();

                function.BeginInvoke(
                    ar =>
                        {
                            lock (sync)
                            {
                                try
                                {
                                    result = function.EndInvoke(ar);
                                }
                                catch (Exception ex)
                                {
                                    operationException = ex;
                                }

                                completed = true;
                                System.Threading.Monitor.Pulse(sync);
                            }
                        }, null);

                return () =>
                    {
                        lock (sync)
                        {
                            // The completed flag covers a callback that already pulsed before the
                            // waiter took the lock; without it Wait would block with no pulse left
                            // to wake it.
                            if (!completed)
                            {
                                System.Threading.Monitor.Wait(sync);
                            }

                            if (operationException != null)
                            {
                                throw operationException;
                            }

                            return result;
                        }
                    };
            }
        }
    }
}
