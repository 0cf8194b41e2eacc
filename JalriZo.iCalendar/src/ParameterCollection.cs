/*
 * Keeps Parameter objects in insertion order on top of CollectionBase, with typed wrappers around
 * its inner List, and turns the whole set into text. ToString builds the parameter part of an
 * iCalendar content line by putting a semicolon before each parameter's text. ToRDF simply joins
 * each parameter's RDF text. Properties such as Attachment look up their parameters by name
 * through FindParameterByName.
 */
using System;
using System.Text;
using System.Collections;

using JalriZo.iCalendar.Parameters;

namespace JalriZo.iCalendar
{
    /// <summary>
    /// Represents a collection of Parameters.
    /// </summary>
    public class ParameterCollection : CollectionBase
    {
        public virtual void Add(Parameter p)
        {
            List.Add(p);
        }

        public void Insert(int index, Parameter p)
        {
            List.Insert(index, p);
        }

        public virtual void Remove(Parameter p)
        {
            List.Remove(p);
        }

        public bool Contains(Parameter p)
        {
            return List.Contains(p);
        }

        public int IndexOf(Parameter p)
        {
            return List.IndexOf(p);
        }

        public void CopyTo(Parameter[] array, int index)
        {
            List.CopyTo(array, index);
        }

        public bool IsSynchronized => List.IsSynchronized;

        public object SyncRoot => List.SyncRoot;

        /// <summary>
        /// Returns the first Parameter whose name matches the given name,
        /// or null if there is none.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Parameter FindParameterByName(string name)
        {
            // Scans in insertion order and stops at the first hit, so when names repeat, later
            // entries are never returned; == is an ordinal, case-sensitive string comparison, and
            // an empty collection gives null.
            foreach (Parameter p in this)
            {
                if (p.Name == name)
                {
                    return p;
                }
            }
            return null;
        }

        public override string ToString()
        {
            StringBuilder parameterValues = new StringBuilder();
            foreach (Parameter value in this)
            {
                // The separator goes before each parameter, not between them: parameters A and B
                // give ";A;B", and an empty collection gives an empty string, so the result can
                // follow a property name directly.
                parameterValues.Append(";");
                parameterValues.Append(value.ToString());
            }
            return parameterValues.ToString();
        }

        public string ToRDF()
        {
            StringBuilder parameterValues = new StringBuilder();
            foreach (Parameter value in this)
            {
                parameterValues.Append(value.ToRDF());
            }
            return parameterValues.ToString();
        }

        /// <summary>
        /// The cast holds as long as items enter only through the typed Add and Insert.
        /// </summary>
        public virtual Parameter this[int index] => (Parameter)List[index];
    }
}
