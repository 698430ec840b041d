/*
 * Keeps providers excluded for a time, each with a stopwatch started when it is added. Expiry is
 * checked lazily against a timeout in seconds that is passed on each call and defaults to 600.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace BRIBEVEL.Modules
{
    public class ProviderBlacklist
    {
        const int DEFAULT_HARD_TIMEOUT = 600;

        public ProviderBlacklist()
        {
            blacklist = new Dictionary<string, Stopwatch>();
        }

        public void Add(string providerId, int hardTimeout = DEFAULT_HARD_TIMEOUT)
        {
            // An entry still within the timeout is left alone, so adding it again does not restart
            // its clock.
            if (!IsBlacklisted(providerId, hardTimeout))
            {
                blacklist[providerId] = new Stopwatch();
                blacklist[providerId].Start();
            }
        }

        public void Remove(string providerId, int hardTimeout = DEFAULT_HARD_TIMEOUT)
        {
            if (IsBlacklisted(providerId, hardTimeout))
            {
                blacklist.Remove(providerId);
            }
        }

        public void Clear()
        {
            blacklist.Clear();
        }

        public bool IsBlacklisted(string providerId, int hardTimeout = DEFAULT_HARD_TIMEOUT)
        {
            if (!blacklist.ContainsKey(providerId))
            {
                return false;
            }

            // Elapsed time is truncated to whole seconds: with a timeout of 600, an entry at 599.9
            // s is still blacklisted, while one at 600.0 s is removed and reported as not
            // blacklisted.
            if ((int)(blacklist[providerId].ElapsedMilliseconds / 1000) >= hardTimeout)
            {
                AdsLogger.LogFormat("Removing provider [{0}] from blacklist. Hard timeout: {1}", providerId, hardTimeout);
                blacklist.Remove(providerId);
                return false;
            }

            return true;
        }


        private Dictionary<string, Stopwatch> blacklist;
    }
}
