/*
 * Keeps Attachment objects in insertion order, with typed wrappers over CollectionBase, and joins
 * their text or RDF forms. Unlike ParameterCollection, ToString adds no separator, so each
 * attachment's text is appended directly after the previous one.
 */
using System;
using System.Text;
using System.Collections;

namespace JalriZo.iCalendar.Properties
{
    public class AttachmentCollection : CollectionBase
    {
        public virtual void Add(Attachment a)
        {
            List.Add(a);
        }

        public void Insert(int index, Attachment a)
        {
            List.Insert(index, a);
        }

        public virtual void Remove(Attachment a)
        {
            List.Remove(a);
        }

        public bool Contains(Attachment a)
        {
            return List.Contains(a);
        }

        public int IndexOf(Attachment a)
        {
            return List.IndexOf(a);
        }

        public void CopyTo(Attachment[] array, int index)
        {
            List.CopyTo(array, index);
        }

        public bool IsSynchronized => List.IsSynchronized;

        public object SyncRoot => List.SyncRoot;

        /// <summary>
        /// Returns the first Attachment whose name matches the given name,
        /// or null if there is none.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Attachment FindAttachmentByName(string name)
        {
            // Returns the first attachment in insertion order whose Name matches exactly under an
            // ordinal comparison; an empty collection or no match gives null.
            foreach (Attachment a in this)
            {
                if (a.Name == name)
                {
                    return a;
                }
            }
            return null;
        }

        public override string ToString()
        {
            StringBuilder attachments = new StringBuilder();
            foreach (Attachment a in this)
            {
                // The texts are joined with nothing between them; an empty collection yields an
                // empty string.
                attachments.Append(a.ToString());
            }
            return attachments.ToString();
        }

        public string ToRDF()
        {
            StringBuilder attachments = new StringBuilder();
            foreach (Attachment attachment in this)
            {
                // Each Attachment.ToRDF ends its element with a newline, so the result has one
                // element per line.
                attachments.Append(attachment.ToRDF());
            }
            return attachments.ToString();
        }

        /// <summary>
        /// The cast holds as long as items enter only through the typed Add and Insert.
        /// </summary>
        public virtual Attachment this[int index] => (Attachment)List[index];
    }
}
