using System.Collections.Generic;

namespace Zaldatec.Catalog
{
    /// <summary>
    /// The subscriptions a worker holds, in the order they were made.
    /// </summary>
    public class URISubscriptions<T>
    {
        private readonly List<T> subscriptions = new List<T>();

        /// <summary>
        /// Number of subscriptions held; valid indexes run from 0 to Counter - 1.
        /// </summary>
        public int Counter
        {
            get { return subscriptions.Count; }
        }

        public T this[int index]
        {
            get { return subscriptions[index]; }
        }

        public void Add(T subscription)
        {
            subscriptions.Add(subscription);
        }

        public void Clear()
        {
            subscriptions.Clear();
        }
    }
}
