using System;

namespace Veldevik.Common.License
{
	/// <summary>
	/// The usage state of a design-time licence: first use, last validation and last genuine check
	/// (all UTC), the daylight-saving flag at the last validation and the number of uses.
	/// </summary>
	public abstract class LicenseState
	{
		protected LicenseState(DesignTimeLicense license)
		{
			License = license;
		}

		public DesignTimeLicense License { get; }

		public DateTime FirstUse { get; set; }

		public DateTime LastValidation { get; set; }

		public DateTime LastIsGenuine { get; set; }

		public bool IsDaylightSavingsTime { get; set; }

		public int Uses { get; set; }

		/// <summary>
		/// True once the state has been loaded from or saved to its file.
		/// </summary>
		public bool Persistent { get; set; }

		public abstract bool Load();

		public abstract bool Save();
	}
}
