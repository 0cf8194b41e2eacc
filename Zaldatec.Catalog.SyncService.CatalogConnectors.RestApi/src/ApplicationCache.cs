/*
 * Holds a process-wide key/value store backed by the default MemoryCache and reached through one
 * static instance, so every caller reads and writes the same items by key.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	using System;
	using System.Runtime.Caching;

	public class ApplicationCache
	{
		#region Fields

		private static readonly ApplicationCache _instance;
		private static MemoryCache _cache;

		#endregion

		#region Constructors

		static ApplicationCache()
		{
			_instance = new ApplicationCache();
			if (_cache == null)
			{
				_cache = MemoryCache.Default;
			}
		}

		private ApplicationCache()
		{
			if (_cache == null)
			{
				_cache = MemoryCache.Default;
			}
		}

		#endregion

		#region Properties

		public static ApplicationCache Instance => _instance;

		#endregion

		#region Methods
		/// <summary>
		/// A missing key gives null and false. A stored item that is not a T makes the cast throw
		/// InvalidCastException.
		/// </summary>
		public bool TryGetItem<T>(string key, out T value) where T : class
		{
			if (_cache.Contains(key))
			{
				value = (T) _cache[key];
				return true;
			}
			value = null;
			return false;
		}

		/// <summary>
		/// MemoryCache rejects null values, so a null is turned away here with false. An existing
		/// key is overwritten.
		/// </summary>
		public bool SetItem<T>(string key, T value)
		{
			if (value == null)
				return false;

			_cache[key] = value;
			return true;
		}

		#endregion
	}
}
