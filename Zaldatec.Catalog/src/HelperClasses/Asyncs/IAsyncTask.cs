/*
 * Task producing a T; ContinueWith chains either an action or a result-transforming function.
 */
using System;

namespace Zaldatec.Catalog.HelperClasses.Asyncs
{
    public interface IAsyncTask<T>
    {
        T Execute();
        IAsyncTask<T> ContinueWith(Action<T> action);
        IAsyncTask<T1> ContinueWith<T1>(Func<T, T1> function);
    }
}
