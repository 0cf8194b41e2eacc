/*
 * Keeps a profile in an XML file, with sections and entries as elements found by their name
 * attribute. Every read loads the file while holding _sync, or reuses the last loaded document
 * when UseCache is on and the file's write time and length still match. Every write loads or
 * creates the document, edits it, saves it and records the new stamp; Changed is then raised
 * outside the lock. A FileSystemWatcher starts with the first ProfileFileChanged subscriber and
 * stops when the last one leaves. Each burst of watcher events restarts a timer, so the event
 * fires once the file has been quiet for half a second and only if its stamp changed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace Zaldatec.Catalog.Config
{
    /// <summary>
    /// A profile kept in an XML file (Name is the file's path):
    /// &lt;profile&gt;&lt;section name="..."&gt;&lt;entry name="..."&gt;value&lt;/entry&gt;&lt;/section&gt;&lt;/profile&gt;.
    /// </summary>
    public class Xml : Profile
    {
        private const string RootName = "profile";
        /// <summary>
        /// Each watcher event pushes the check back by this much, so writes closer together than
        /// 500 ms lead to a single check.
        /// </summary>
        private const int ChangeSettleTimeInMs = 500;

        /// <summary>
        /// Guards the cached document, both stamps and the handler list; file reads and saves
        /// happen while it is held.
        /// </summary>
        private readonly object _sync = new object();
        private XmlDocument _document;
        /// <summary>
        /// Write time and length of the file when _document was read or saved; Load compares
        /// against it.
        /// </summary>
        private string _documentStamp;
        private FileSystemWatcher _watcher;
        private Timer _changeTimer;
        /// <summary>
        /// Stamp last reported through ProfileFileChanged. It is kept apart from _documentStamp, so
        /// the profile's own saves are still reported.
        /// </summary>
        private string _watchedStamp;
        private EventHandler _profileFileChanged;

        public Xml(string fileName)
            : base(fileName)
        {
        }

        /// <summary>
        /// Copies only the base state; the copy has no cached document and no watcher, and reads
        /// the file again on first use.
        /// </summary>
        private Xml(Xml xml)
            : base(xml)
        {
        }

        /// <summary>
        /// Raised once per change of the file (after its writes settle), from a FileSystemWatcher.
        /// </summary>
        public event EventHandler ProfileFileChanged
        {
            add
            {
                lock (_sync)
                {
                    // The first subscriber starts the watcher; later subscribers only join the
                    // delegate.
                    if (_watcher == null)
                    {
                        StartWatching();
                    }
                    _profileFileChanged += value;
                }
            }
            remove
            {
                lock (_sync)
                {
                    _profileFileChanged -= value;
                    // Removing the last handler disposes the watcher and the timer; a callback
                    // already under way then finds no handler and raises nothing.
                    if (_profileFileChanged == null && _watcher != null)
                    {
                        _watcher.Dispose();
                        _changeTimer.Dispose();
                        _watcher = null;
                    }
                }
            }
        }

        public override string DefaultName
        {
            get { return Statics.ConfigXmlLocation; }
        }

        public override object Clone()
        {
            return new Xml(this);
        }

        #region Reading
        public override object GetValue(string section, string entry)
        {
            lock (_sync)
            {
                // A missing file, section or entry each give null, because the Find helpers pass
                // null through.
                return FindEntry(FindSection(Load(), section), entry)?.InnerText;
            }
        }

        public override string[] GetSectionNames()
        {
            lock (_sync)
            {
                // With no file this returns an empty array rather than null.
                return GetNames(Load()?.DocumentElement);
            }
        }

        public override string[] GetEntryNames(string section)
        {
            lock (_sync)
            {
                return GetNames(FindSection(Load(), section));
            }
        }
        #endregion

        #region Writing
        public override void SetValue(string section, string entry, object value)
        {
            // Null means removal, so setting null raises RemoveEntry events instead of SetValue
            // events.
            if (value == null)
            {
                RemoveEntry(section, entry);
                return;
            }
            VerifyNotReadOnly();
            // Changing is raised before the file is touched; a cancel leaves the file as it was.
            if (!RaiseChanging(ProfileChangeType.SetValue, section, entry, value))
            {
                return;
            }
            lock (_sync)
            {
                // Load returns null when the file is missing; a new document with a declaration
                // and the profile root is then created and saved below.
                XmlDocument doc = Load() ?? CreateDocument();
                // Missing sections and entries are appended at the end, each carrying its name
                // attribute.
                XmlElement sectionElement = FindSection(doc, section) ?? AppendNamed(doc.DocumentElement, "section", section);
                XmlElement entryElement = FindEntry(sectionElement, entry) ?? AppendNamed(sectionElement, "entry", entry);
                // Invariant culture, so 1.5 is written as "1.5" on any locale and reads back
                // through the typed getters of Profile.
                entryElement.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
                Save(doc);
            }
            // Raised after the save and outside the lock.
            RaiseChanged(ProfileChangeType.SetValue, section, entry, value);
        }

        public override void RemoveEntry(string section, string entry)
        {
            VerifyNotReadOnly();
            Remove(ProfileChangeType.RemoveEntry, section, entry, doc => FindEntry(FindSection(doc, section), entry));
        }

        public override void RemoveSection(string section)
        {
            VerifyNotReadOnly();
            Remove(ProfileChangeType.RemoveSection, section, null, doc => FindSection(doc, section));
        }

        private void Remove(ProfileChangeType changeType, string section, string entry, Func<XmlDocument, XmlElement> find)
        {
            lock (_sync)
            {
                XmlDocument doc = Load();
                XmlElement element = find(doc);
                // Nothing to remove, including when the file is missing, raises no events; a
                // cancel leaves the file untouched.
                if (element == null || !RaiseChanging(changeType, section, entry, null))
                {
                    return;
                }
                element.ParentNode.RemoveChild(element);
                Save(doc);
            }
            RaiseChanged(changeType, section, entry, null);
        }
        #endregion

        #region File
        /// <summary>
        /// Reads the file, or returns the document read before when UseCache is set and the file is unchanged; null when there is no file.
        /// </summary>
        private XmlDocument Load()
        {
            // The stamp doubles as the existence check: null means there is no file.
            string stamp = GetStamp(Name);
            if (stamp == null)
            {
                return null;
            }
            // Without UseCache the file is parsed on every call.
            if (UseCache && _document != null && stamp == _documentStamp)
            {
                return _document;
            }
            XmlDocument doc = new XmlDocument();
            // A malformed file makes XmlDocument.Load throw XmlException, which reaches the
            // caller.
            doc.Load(Name);
            _document = doc;
            _documentStamp = stamp;
            return doc;
        }

        private void Save(XmlDocument doc)
        {
            doc.Save(Name);
            _document = doc;
            // Stamping after the save lets the next Load, when UseCache is on, reuse this document
            // instead of parsing what was just written.
            _documentStamp = GetStamp(Name);
        }

        private static XmlDocument CreateDocument()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            doc.AppendChild(doc.CreateElement(RootName));
            return doc;
        }

        /// <summary>
        /// Gets what tells one version of the file from another (write time and length), null when it does not exist.
        /// </summary>
        private static string GetStamp(string fileName)
        {
            FileInfo file = new FileInfo(fileName);
            // Ticks and length joined by a colon; a change in either one gives a new stamp.
            return file.Exists ? file.LastWriteTimeUtc.Ticks + ":" + file.Length : null;
        }

        private void StartWatching()
        {
            // Resolved once at start, because the watcher needs the directory and the file name
            // separately.
            string path = Path.GetFullPath(Name);
            // The stamp at start is the baseline; a change is reported only when the settled stamp
            // differs from it.
            _watchedStamp = GetStamp(path);
            // Created disarmed; only watcher events arm it.
            _changeTimer = new Timer(OnFileSettled, path, Timeout.Infinite, Timeout.Infinite);
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
            _watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size;
            // Each event restarts the one-shot countdown instead of reporting at once.
            FileSystemEventHandler onEvent = (sender, e) => _changeTimer.Change(ChangeSettleTimeInMs, Timeout.Infinite);
            _watcher.Changed += onEvent;
            _watcher.Created += onEvent;
            _watcher.Deleted += onEvent;
            // Renamed uses its own delegate type, so it is wrapped to reach the shared handler.
            _watcher.Renamed += (sender, e) => onEvent(sender, e);
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Runs on a timer thread. A deleted file gives a null stamp, which differs from an earlier
        /// stamp and is therefore reported.
        /// </summary>
        private void OnFileSettled(object path)
        {
            EventHandler handler;
            lock (_sync)
            {
                string stamp = GetStamp((string)path);
                // Nothing is raised when the settled stamp matches the last one reported.
                if (stamp == _watchedStamp)
                {
                    return;
                }
                _watchedStamp = stamp;
                handler = _profileFileChanged;
            }
            // Invoked outside the lock, so a handler that reads the profile, or waits on another
            // thread that does, does not run while holding _sync.
            handler?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Elements
        private static XmlElement FindSection(XmlDocument doc, string section)
        {
            return FindNamed(doc?.DocumentElement, "section", section);
        }

        private static XmlElement FindEntry(XmlElement sectionElement, string entry)
        {
            return FindNamed(sectionElement, "entry", entry);
        }

        private static XmlElement FindNamed(XmlElement parent, string elementName, string name)
        {
            // Looks only at direct children, matching the element name and an exact,
            // case-sensitive name attribute; when names repeat, the first match wins.
            return parent?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == elementName && e.GetAttribute("name") == name);
        }

        private static XmlElement AppendNamed(XmlElement parent, string elementName, string name)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(elementName);
            element.SetAttribute("name", name);
            return (XmlElement)parent.AppendChild(element);
        }

        private static string[] GetNames(XmlElement parent)
        {
            // Names come in document order with duplicates kept; an element without a name
            // attribute gives an empty string.
            return parent == null ? new string[0] : parent.ChildNodes.OfType<XmlElement>().Select(e => e.GetAttribute("name")).ToArray();
        }
        #endregion
    }
}
