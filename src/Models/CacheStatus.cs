using Culture_Models.Interfaces;

namespace SolbeVan.Client.Models
{
    /// <summary>
    /// Utility class for easily checking if data is cached or not in the DataService so I don't have to access
    /// its private _cache field and do all this logic and risk unsafe access
    /// </summary>
    public static class CacheStatus
    {
        //local record of when we last set each entity type, whether cache still has it or not
        private static readonly Dictionary<Type, DateTime> Status = new();
        
        /// <summary>
        /// When the data is stale we want to fetch current data from server and
        /// not rely on what was cached so we can support interactive multi-user editing
        ///
        /// But for searching we don't have to that because we only care about the non-staff experience
        /// </summary>
        private static readonly TimeSpan StaleTime = TimeSpan.FromMinutes(5);
        
        /// <summary>
        /// Check if data is fresh and not stale
        /// </summary>
        public static bool Get<T>() where T : ICosmosEntity
        {
            //this will be DateTime.UnixEpoch If not present at all
            var lastSetTime = Status.GetValueOrDefault(typeof(T), DateTime.UnixEpoch);
            
            //ensure lastSet + StaleTime is still later than now, otherwise return false
            var ts = DateTime.UtcNow - lastSetTime;
            // Strict less-than: an entry set exactly five minutes ago already counts as stale. A
            // missing type falls back to UnixEpoch, so the gap is decades and this returns false.
            return ts < StaleTime;
        }
        
        /// <summary>
        /// Call this method to indicate that I just grabbed all the current data in the cache and I'd like to make a note that the cache is now fresh
        /// </summary>
        public static void Set<T>(bool loaded) where T : ICosmosEntity
        {
            // Passing false drops the entry entirely rather than storing an old time, so the next
            // Get reports stale until a full load calls Set(true) again.
            if (loaded)
            {
                // Stored in UTC to match the UtcNow comparison in Get; mixing local time would
                // skew freshness by the zone offset.
                Status[typeof(T)] = DateTime.UtcNow;
            }
            else
            {
                Status.Remove(typeof(T));
            }
        }
        
    }
    
}
