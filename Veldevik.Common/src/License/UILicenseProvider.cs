using System;
using System.ComponentModel;

namespace Veldevik.Common.License
{
	/// <summary>
	/// Provides a license provider for running and runtime environment that will
	/// display the message as little dialogs.
	/// </summary>
	/// <remarks>
	/// Most developers will not use this class directly.  Please use <see cref="LicenseManager.Validate(Type)" />
	/// or <see cref="LicenseManager.Validate(Type, Object)" />
	/// </remarks>
	public class UILicenseProvider : ComponentLicenseProvider
	{
		/// <summary>
		/// For a trial, a valid license offers to continue, and expiry is reported ahead of a
		/// generic invalid message. For a full license, an invalid key is reported before an
		/// unsupported version. A null license shows nothing.
		/// </summary>
		public override void DisplayDesignTimeWarning(Type type, DesignTimeLicense license)
		{
			if (license == null)
				return;

			if (license.IsTrial)
			{
				if (license.IsValid)
					LicenseDialog.ContinueTrial(type, license);
				else if (license.IsExpired)
					LicenseDialog.DisplayExpired(type, license);
				else
					LicenseDialog.DisplayInvalid(type, license);
			}
			else
			{
				if (!license.IsValid)
					LicenseDialog.DisplayInvalid(type, license);
				else if (license.UnsupportedVersion)
					LicenseDialog.DisplayUnsupportedVersion(type, license);
			}
		}

		public override void DisplayRuntimeWarning(RunTimeLicense license)
		{
			if (license == null)
				return;

			LicenseDialog.DisplayRuntimeTrial(license.Product, license.IsTrial, license.IsValid, license.UnsupportedVersion, license.InvalidReason);
		}
	}
}
