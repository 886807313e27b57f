using System;
using System.Windows.Forms;

namespace Veldevik.Common.License
{
	/// <summary>
	/// Shows the licence messages as message dialogs.
	/// </summary>
	public static class LicenseDialog
	{
		/// <summary>
		/// When set, each message is handed here instead of being shown (used by tests).
		/// </summary>
		public static Action<string> ShowMessage { get; set; }

		public static void ContinueTrial(Type type, DesignTimeLicense license)
		{
			Show("This is a trial license of " + license.Product + " for " + type.Name + ".", MessageBoxIcon.Information);
		}

		public static void DisplayExpired(Type type, DesignTimeLicense license)
		{
			Show(license.InvalidReason, MessageBoxIcon.Error);
		}

		public static void DisplayInvalid(Type type, DesignTimeLicense license)
		{
			Show(license.InvalidReason, MessageBoxIcon.Error);
		}

		public static void DisplayUnsupportedVersion(Type type, DesignTimeLicense license)
		{
			Show(license.InvalidReason, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Shows nothing for a valid full licence.
		/// </summary>
		public static void DisplayRuntimeTrial(string product, bool isTrial, bool isValid, bool unsupportedVersion, string invalidReason)
		{
			if (!isValid || unsupportedVersion)
				Show(product + ": " + invalidReason, MessageBoxIcon.Error);
			else if (isTrial)
				Show("This program uses a trial license of " + product + ".", MessageBoxIcon.Information);
		}

		private static void Show(string text, MessageBoxIcon icon)
		{
			if (ShowMessage != null)
				ShowMessage(text);
			else
				MessageBox.Show(text, "License", MessageBoxButtons.OK, icon);
		}
	}
}
