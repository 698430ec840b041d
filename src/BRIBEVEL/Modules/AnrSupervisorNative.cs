/*
 * Static Initialize, Start and Stop hooks that AnrSupervisor calls; as written, each returns at
 * once with no effect.
 */
namespace BRIBEVEL.Modules
{
	public static class AnrSupervisorNative
	{
		public static void Initialize(bool enable, uint responseTimeoutInSec, uint testIntervalInSec, string eventKey)
		{
		}

		public static void Start()
		{
		}

		public static void Stop()
		{
		}
	}
}
