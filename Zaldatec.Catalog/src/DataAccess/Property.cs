/*
 * Holds one named value and marks it changed on every set of Value, even to the same value, until
 * ResetChangedFlag clears the mark; each set also raises ValueChange, which a PropertyCollection
 * passes on as its own PropertyChange.
 */
namespace Zaldatec.Catalog.DataAccess
{
    /// <summary>
    /// A named, typed value of an element; remembers whether it was changed since it was read.
    /// </summary>
    public class Property : IProperty
    {
        private object _value;
        private bool _changed;

        public event PropertyChangeEventHandler ValueChange;

        public Property(string name, string dataType, object value)
        {
            Name = name;
            DataType = dataType;
            // Writing the field directly leaves a freshly read value unmarked and raises no event.
            _value = value;
        }

        public string Name { get; }

        public string DataType { get; }

        public bool ReadOnly
        {
            get { return false; }
        }

        public bool Changed
        {
            get { return _changed; }
        }

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _changed = true;
                if (ValueChange != null)
                    ValueChange(this, new PropertyChangeEventArgs(this));
            }
        }

        public void ResetChangedFlag()
        {
            _changed = false;
        }
    }
}
