namespace JalriZo.iCalendar.Properties {
    using System;
    using System.Text;
    using System.Collections;

    public class RelatedToCollection : CollectionBase {

        public virtual void Add (RelatedTo r) {
            this.List.Add ((object) r);
        }

        public void Insert (int index, RelatedTo r) {
            this.List.Insert (index, (object)r);
        }

        public virtual void Remove (RelatedTo r) {
            this.List.Remove ((object)r);
        }

        public bool Contains (RelatedTo r) {
            return this.List.Contains ((object)r);
        }

        public int IndexOf(RelatedTo r) {
            return this.List.IndexOf((object)r);
        }

        public void CopyTo(RelatedTo[] array, int index) {
            ((System.Collections.ICollection) this.List).CopyTo((System.Array) array, index);
        }


        public bool IsSynchronized {
            get { return ((System.Collections.ICollection) this.List).IsSynchronized; }
        }

        public object SyncRoot {
            get { return ((System.Collections.ICollection) this.List).SyncRoot; }
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            foreach (RelatedTo r in this) {
                sb.Append (r.ToString());
            }
            return sb.ToString();
        }

        public string ToRDF() {
            StringBuilder sb = new StringBuilder();
            foreach (RelatedTo r in this) {
                sb.Append (r.ToRDF());
            }
            return sb.ToString();
        }

        public virtual RelatedTo this[int index] {
            get { return (RelatedTo) this.List[index]; }
        }
    }
}
