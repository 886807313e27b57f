using System;

namespace Veldevik.Common.License
{
	/// <summary>
	/// The result of a run-time check: the flags read from the saved key.
	/// </summary>
	public abstract class RunTimeLicense : System.ComponentModel.License
	{
		protected RunTimeLicense(
			Type type,
			string product,
			bool isTrial,
			bool isValid,
			bool unsupportedVersion,
			string invalidReason)
		{
			Product = product;
			IsTrial = isTrial;
			IsValid = isValid;
			UnsupportedVersion = unsupportedVersion;
			InvalidReason = invalidReason;
		}

		public string Product { get; }

		public bool IsTrial { get; }

		public bool IsValid { get; }

		public bool UnsupportedVersion { get; }

		public string InvalidReason { get; }

		/// <summary>
		/// A run-time licence is not given the key it was checked with.
		/// </summary>
		public override string LicenseKey
		{
			get
			{
				return string.Empty;
			}
		}

		public override void Dispose()
		{
		}
	}
}
