using System.Collections.Generic;

namespace BRIBEVEL.Modules
{
    /// <summary>
    /// Both lists start empty rather than null.
    /// </summary>
    [System.Serializable]
    public class ProviderPriorities
    {
        // List of priorities to follow by type
        public List<string> videos = new List<string>();
        public List<string> interstitials = new List<string>();
    }
}
