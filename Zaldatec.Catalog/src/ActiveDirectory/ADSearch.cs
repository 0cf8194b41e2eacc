using System;
using System.DirectoryServices;

namespace Zaldatec.Catalog.ActiveDirectory
{
    public class ADSearch : IDisposable
    {
        #region private variables
        private string _Name;
        private DirectorySearcher _Search;
        private System.DirectoryServices.SearchResultCollection _SearchResult;
        #endregion

        #region public ADSearch property

        /// <summary>
        /// Gets the directory searcher object.
        /// </summary>
        public System.DirectoryServices.DirectorySearcher Searcher
        {
            get
            {
                return _Search;
            }
        }

        #endregion

        #region constructor ADSearch
        //Constructors are internal. Use member functions of the ADLayer class to 
        //obtain instances of this class.
        internal ADSearch(string name, DirectorySearcher search)
        {
            _Name = name;
            _Search = search;
            _SearchResult = null;
        }
        #endregion

        #region public ADSearch methods

        public string Name
        {
            get { return _Name; }
        }

        public System.DirectoryServices.SearchResultCollection SearchResult
        {
            get
            {
                // The search runs on first read only; later reads return the same collection, so
                // directory changes made afterwards are not seen.
                if (_SearchResult == null) _SearchResult = _Search.FindAll();
                return _SearchResult;
            }
        }

        public override string ToString()
        {
            return _Name;
        }

        #endregion

        #region IDisposable members and related methods
        /// <summary>
        /// Explicit implementation: callers must cast to IDisposable or use a using block to reach
        /// it.
        /// </summary>
        void IDisposable.Dispose()
        {
            //The Dispose method leaves the Disposable object in an unusable state.

            if (_Search != null) _Search.Dispose();
            // A result collection exists only if SearchResult was read before.
            if (_SearchResult != null) _SearchResult.Dispose();

        }
        #endregion
    }
}
