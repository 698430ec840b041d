/*
 * Compares System.Version values on Major and Minor only, ignoring build and revision.
 */
using System;

public static class VersionComparison
{
	private struct MinorVersionComparer : IComparable<Version>
	{
		private readonly Version _version;

		public MinorVersionComparer(Version version)
		{
			_version = new Version(version.Major, version.Minor);
		}

		public int CompareTo(Version other)
		{
			return _version.CompareTo(new Version(other.Major, other.Minor));
		}
	}

	public static bool MinorVersionBiggerOrEqualThan(this Version self, Version version)
	{
		// Example: 1.3.0 against 1.2.9 gives true, and 1.2.5 against 1.2.0 also gives true because
		// only 1.2 is compared.
		return new MinorVersionComparer(self).CompareTo(version) >= 0;
	}
}
