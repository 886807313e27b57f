/*
 * Supplies the .NET license classes to the dialog-showing provider and moves license keys in and
 * out of a LicenseContext. The key stored in the context is the encrypted one that the license's
 * LicenseKey returns. LoadFromSavedKey decrypts it before validation.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Veldevik.Common.Collections;

namespace Veldevik.Common.License
{
	public class NetLicenseProvider : UILicenseProvider
	{
		public override RunTimeLicense CreateRunTimeLicense(
			Type type,
			string product,
			bool isTrial,
			bool isValid,
			bool unsupportedVersion,
			string invalidReason)
		{
			return new NetRunTimeLicense(type, product, isTrial, isValid, unsupportedVersion, invalidReason);
		}

		public override DesignTimeLicense CreateDesignTimeLicense(Type type, string fileName)
		{
			return new NetDesignTimeLicense(this, type, fileName);
		}

		/// <summary>
		/// Saves the license key into the LicenseContext.
		/// </summary>
		protected override void SaveLicenseKey(
			LicenseContext context,
			Type type,
			DesignTimeLicense license)
		{
			if (license != null)
				context.SetSavedLicenseKey(type, license.LicenseKey);
		}

		/// <summary>
		/// Attempts to load the license for the given type from the LicenseContext.
		/// </summary>
		protected override void LoadFromSavedKey(
			LicenseContext context,
			Type type,
			ref bool isValid,
			ref bool isTrial,
			ref bool unsupportedVersion,
			ref string product,
			ref string invalidReason)
		{
			string savedKey = context.GetSavedLicenseKey(type, null);

			if (string.IsNullOrEmpty(savedKey))
			{
				// When no key is stored without an assembly, each loaded non-dynamic assembly is
				// tried in turn, and the search stops at the first that yields a key.
				Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

				for (int i = 0; i < assemblies.Length; i++)
				{
					if (assemblies[i].IsDynamic)
					{
						continue;
					}

					savedKey = context.GetSavedLicenseKey(type, assemblies[i]);

					if (!string.IsNullOrEmpty(savedKey))
					{
						break;
					}
				}
			}

			// With no key found anywhere, every ref value stays as the caller passed it.
			if (!string.IsNullOrEmpty(savedKey))
			{
				// A failed validation replaces whatever reason ValidateKey gave with a fixed
				// message. The other out values keep what ValidateKey assigned.
				if (!ValidateKey(type, LicenseEncoder.Decrypt(savedKey),
					out product, out isTrial, out isValid, out unsupportedVersion, out invalidReason))
					invalidReason = "Invalid License Key";

				// Falls back to the provider's Product when validation returned no product name.
				if (string.IsNullOrEmpty(product))
					product = Product;
			}
		}
	}
}
