/*
 * Defines the relationship-type parameter, with parent, child and sibling names as static strings;
 * the text constructor trims its input but does not check it, so other values are kept as given.
 */
using System;

namespace JalriZo.iCalendar.Parameters
{
    public sealed class RelationshipType : Parameter
    {
        private static string _parent = "PARENT";
        private static string _child = "CHILD";
        private static string _sibling = "SIBLING";
        private string _value;

        public RelationshipType()
        {
            Name = Parameter.RelationshipType;
        }

        public RelationshipType(string parameterValue) : this()
        {
            _value = parameterValue.Trim();
        }

        public static string Parent => _parent;

        public static string Child => _child;

        public static string Sibling => _sibling;

        public override string Value => _value;
    }
}
