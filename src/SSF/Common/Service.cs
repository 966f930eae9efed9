using System;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// Result values for values stored in the cache
    /// </summary>
    public enum CacheValueStatus
    {
        /// <summary>
        /// TrySetValueIncreasing returns ValueDecreased when the new value is not greater than the
        /// stored one.
        /// </summary>
        Success = 0,
        /// <summary>
        /// Returned by the lookup and set methods when the key is absent; the Try methods report
        /// through this status rather than throwing.
        /// </summary>
        KeyNotFound = 1,
        ValueDecreased = 2
    }

    /// <summary>
    /// Thread safe type cache for tool status
    /// As the software is running the keys and status values will be stored here
    /// </summary>
    public interface ICache<T> : System.Collections.Generic.IComparer<T>
    {
        /// <summary>
        /// Add a key to the cache
        /// </summary>
        /// <param name="key">String name of key</param>
        /// <param name="item">Object to store as the value</param>
        /// <param name="dateAdded">DateTime instance with date the entry was created</param>
        void Add(string key, T item, DateTime dateAdded);

        /// <summary>
        /// Try to get the value store in the cache
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        CacheValueStatus TryGetValue(string key, out T value);

        /// <summary>
        /// Replace the current value for the key if the key exists 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        CacheValueStatus TrySetValue(string key, T value);

        /// <summary>
        /// Replace the current value for the key only if the new value is greater than the current value 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        CacheValueStatus TrySetValueIncreasing(string key, T value);

        /// <summary>
        /// Verify the key exists
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool ContainsKey(string key);

        /// <summary>
        /// returns the number of entries in the cache
        /// </summary>
        /// <returns></returns>
        int Count();

        /// <summary>
        /// removes all entries from the cache
        /// </summary>
        void Clear();
    }
}
