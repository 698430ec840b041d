/*
 * Holds provider settings for each ad format (videos, interstitials and banners) as lists of
 * string dictionaries, each list starting empty.
 */
using System.Collections.Generic;

namespace BRIBEVEL.Modules
{
    public class NetworkProviders
    {
        public List<Dictionary<string, string>> videos = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> interstitials = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> banners = new List<Dictionary<string, string>>();
    }
}
