namespace Zaldatec.Catalog.Classes
{
    using System;
    using System.Linq;

    public static class EnumEx
    {
        /// <summary>
        /// Returns the values of an enumeration as an indexable array, ordered by value.
        /// </summary>
        public static object[] GetValues(Type enumType)
        {
            // Boxing each value gives an object array that callers can index without knowing the
            // enum type.
            return Enum.GetValues(enumType).Cast<object>().ToArray();
        }
    }
}
