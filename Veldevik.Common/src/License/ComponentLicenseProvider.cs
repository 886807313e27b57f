using System;
using System.ComponentModel;
using System.IO;

namespace Veldevik.Common.License
{
	/// <summary>
	/// Grants a licence to a component marked with <see cref="LicenseProviderAttribute"/>. At design
	/// time the licence file beside the component's assembly, named after the component's full type
	/// name with the extension ".lic", is checked and its key saved into the licence context; at run
	/// time the saved key is checked. An invalid licence is refused.
	/// </summary>
	public abstract class ComponentLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// The product named when a key names none.
		/// </summary>
		public string Product
		{
			get
			{
				return "Veldevik";
			}
		}

		/// <summary>
		/// The base creates no licence, which is refused.
		/// </summary>
		public virtual RunTimeLicense CreateRunTimeLicense(
			Type type,
			string product,
			bool isTrial,
			bool isValid,
			bool unsupportedVersion,
			string invalidReason)
		{
			return null;
		}

		/// <summary>
		/// The base creates no licence, which is refused.
		/// </summary>
		public virtual DesignTimeLicense CreateDesignTimeLicense(Type type, string fileName)
		{
			return null;
		}

		protected virtual void SaveLicenseKey(LicenseContext context, Type type, DesignTimeLicense license)
		{
		}

		protected virtual void LoadFromSavedKey(
			LicenseContext context,
			Type type,
			ref bool isValid,
			ref bool isTrial,
			ref bool unsupportedVersion,
			ref string product,
			ref string invalidReason)
		{
		}

		public virtual void DisplayDesignTimeWarning(Type type, DesignTimeLicense license)
		{
		}

		public virtual void DisplayRuntimeWarning(RunTimeLicense license)
		{
		}

		/// <summary>
		/// Checks a saved key, the licence XML, the same way a design-time licence checks its file.
		/// </summary>
		protected bool ValidateKey(
			Type type,
			string key,
			out string product,
			out bool isTrial,
			out bool isValid,
			out bool unsupportedVersion,
			out string invalidReason)
		{
			DesignTimeLicense license = CreateDesignTimeLicense(type, null);
			bool verified = license != null && license.Check(key);

			product = verified ? license.Product : null;
			isTrial = verified && license.IsTrial;
			isValid = verified && license.IsValid;
			unsupportedVersion = verified && license.UnsupportedVersion;
			invalidReason = license == null ? null : license.InvalidReasonRunTime;

			return isValid;
		}

		public override System.ComponentModel.License GetLicense(
			LicenseContext context,
			Type type,
			object instance,
			bool allowExceptions)
		{
			string invalidReason;

			if (context.UsageMode == LicenseUsageMode.Designtime)
			{
				DesignTimeLicense license = CreateDesignTimeLicense(type,
					Path.Combine(Path.GetDirectoryName(type.Assembly.Location), type.FullName + ".lic"));

				if (license != null)
					license.Validate();

				DisplayDesignTimeWarning(type, license);

				if (license != null && license.IsValid && !license.UnsupportedVersion)
				{
					SaveLicenseKey(context, type, license);
					return license;
				}

				invalidReason = license == null ? null : license.InvalidReason;
			}
			else
			{
				bool isValid = false, isTrial = false, unsupportedVersion = false;
				string product = Product;
				invalidReason = "No License Key";

				LoadFromSavedKey(context, type, ref isValid, ref isTrial, ref unsupportedVersion, ref product, ref invalidReason);

				RunTimeLicense license = CreateRunTimeLicense(type, product, isTrial, isValid, unsupportedVersion, invalidReason);

				DisplayRuntimeWarning(license);

				if (license != null && license.IsValid && !license.UnsupportedVersion)
					return license;
			}

			if (allowExceptions)
				throw new LicenseException(type, instance, invalidReason);

			return null;
		}
	}
}
