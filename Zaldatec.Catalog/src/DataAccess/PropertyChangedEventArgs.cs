using System;

namespace Zaldatec.Catalog.DataAccess
{
    /// <summary>
    /// Event arguments of the PropertyChangedEventHandler delegate.
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs
    {
    }
}
