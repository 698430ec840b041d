using UnityEngine;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// Version of the running build: AppVersion is the player version, BuildNumber the build
    /// counter of this release.
    /// </summary>
    public static class BuildInfo
    {
        public static string AppVersion
        {
            get { return Application.version; }
        }

        public static string BuildNumber
        {
            get { return "1"; }
        }
    }
}
