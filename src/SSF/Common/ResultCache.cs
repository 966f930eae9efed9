using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// ResultCache - This is the class that's place in server cache.
    /// Task TaskManager running on the server updates the ScanResults in this cache
    /// client side retrieves the scanResults from cache via the API on server.
    /// </summary>
    public class ResultCache : ICache<ScanResult>, IComparer<ScanResult>
    {
        /// <summary>
        /// DateModified decides which entries survive eviction.
        /// </summary>
        public class CacheItem
        {
            public ScanResult ScanResult { get; set; }

            public DateTime DateModified { get; set; }

            public CacheItem() { }

            public CacheItem(ScanResult scanResult, DateTime dateAdded)
            {
                ScanResult = scanResult;
                DateModified = dateAdded;
            }
        }

        private readonly Dictionary<string, CacheItem> _cacheItems;

        private static readonly ResultCache _instance = new ResultCache();

        private ResultCache()
        {
            _cacheItems = new Dictionary<string, CacheItem>();
        }

        public static ResultCache Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate key. Eviction runs after the lock
        /// is released.
        /// </summary>
        public void Add(string key, ScanResult item, DateTime dateAdded)
        {
            lock (_cacheItems)
            {
                _cacheItems.Add(key, new CacheItem(item, dateAdded));
            }
            RemoveExcessItems(10);
        }

        /// <summary>
        /// Hands back the stored reference. Changes made through it do not update DateModified.
        /// </summary>
        public CacheValueStatus TryGetValue(string key, out ScanResult value)
        {
            lock (_cacheItems)
            {
                if (_cacheItems.TryGetValue(key, out var cacheItem))
                {
                    value = cacheItem.ScanResult;
                    return CacheValueStatus.Success;
                }
            }

            value = null;
            return CacheValueStatus.KeyNotFound;
        }

        public CacheValueStatus TrySetValue(string key, ScanResult value)
        {
            lock (_cacheItems)
            {
                if (_cacheItems.ContainsKey(key))
                {
                    _cacheItems[key].ScanResult = value;
                    _cacheItems[key].DateModified = DateTime.UtcNow;
                    return CacheValueStatus.Success;
                }
            }

            return CacheValueStatus.KeyNotFound;
        }

        // Tries to set the value
        // Will only set if the value is greater
        // than or equal to the previous value set
        // This prevents overeager tasks from setting
        // a higher progress before a task that completed earlier
        public CacheValueStatus TrySetValueIncreasing(string key, ScanResult value)
        {
            // Equal progress still replaces the stored value. Both the existing and the new value
            // must be non-null.
            lock (_cacheItems)
            {
                if (_cacheItems.ContainsKey(key))
                {
                    var existingValue = _cacheItems[key].ScanResult;

                    if (Compare(existingValue, value) > 0)
                        return CacheValueStatus.ValueDecreased;
                    
                    _cacheItems[key].ScanResult = value;
                    _cacheItems[key].DateModified = DateTime.UtcNow;
                    return CacheValueStatus.Success;
                }
            }

            return CacheValueStatus.KeyNotFound;
        }

        public bool ContainsKey(string key)
        {
            lock (_cacheItems)
            {
                return _cacheItems.ContainsKey(key);
            }
        }

        public int Count()
        {
            lock (_cacheItems)
            {
                return _cacheItems.Count;
            }
        }

        public void Clear()
        {
            lock (_cacheItems)
            {
                _cacheItems.Clear();
            }
        }

        /// <summary>
        /// Does nothing while the whole cache holds at most itemsAllowedPerController entries.
        /// </summary>
        private void RemoveExcessItems(int itemsAllowedPerController)
        {
            lock (_cacheItems)
            {
                if (_cacheItems.Count <= itemsAllowedPerController)
                    return;

                // Keys are counted per controller by prefix, using the full type name of each
                // concrete ISoftwareController.
                var itemsToRemove = Assembly.GetAssembly(typeof(ISoftwareController)).GetTypes()
                    .Where(x => x.GetInterfaces().Contains(typeof(ISoftwareController)))
                    .Where(x => !x.IsAbstract)
                    .Select(x => x.FullName)
                    .Select(controllerName => _cacheItems.Where(x => x.Key.StartsWith(controllerName)).ToList())
                    .Where(items => items.Count > itemsAllowedPerController)
                    .SelectMany(items => items.OrderByDescending(x => x.Value.DateModified)
                        .Skip(itemsAllowedPerController)
                        .ToList());

                foreach (var kvp in itemsToRemove)
                {
                    _cacheItems.Remove(kvp.Key);
                }
            }
        }

        /// <summary>
        /// Orders by Progress alone, with results limited to -1, 0 or 1. Example: 40 against 75
        /// gives -1.
        /// </summary>
        public int Compare(ScanResult x, ScanResult y)
        {
            return Math.Sign(x.Progress - y.Progress);
        }

    }
}
