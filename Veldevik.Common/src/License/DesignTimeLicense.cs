using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Veldevik.Common.License
{
	/// <summary>
	/// A licence read from a licence file at design time: signed XML with the elements SerialNumber,
	/// Product, Trial, Expires and Version. It is valid only when its signature verifies, it has not
	/// expired and its usage state has not been tampered with.
	/// </summary>
	public abstract class DesignTimeLicense : System.ComponentModel.License
	{
		private readonly Type type;
		private readonly string licenseKey = string.Empty;
		private LicenseState localState;

		/// <summary>
		/// Reads the licence file, if there is one; the usage state of the type is kept per user.
		/// </summary>
		protected DesignTimeLicense(ComponentLicenseProvider provider, Type type, string fileName)
		{
			this.type = type;
			ConfigFileName = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"Veldevik", type.FullName + ".state");

			if (fileName != null && File.Exists(fileName))
				licenseKey = File.ReadAllText(fileName);

			InvalidReasonRunTime = "Invalid License Key";
		}

		/// <summary>
		/// The licence XML as read from the file.
		/// </summary>
		public override string LicenseKey
		{
			get
			{
				return licenseKey;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return licenseKey.Length == 0;
			}
		}

		/// <summary>
		/// The file that keeps the usage state.
		/// </summary>
		public string ConfigFileName { get; }

		public LicenseState LocalState
		{
			get
			{
				return localState ?? (localState = CreateLicenseState());
			}
		}

		public string SerialNumber { get; private set; }

		public string Product { get; private set; }

		public bool IsTrial { get; private set; }

		public bool IsValid { get; private set; }

		public bool IsExpired { get; private set; }

		public bool UnsupportedVersion { get; private set; }

		public string InvalidReason { get; protected set; }

		public string InvalidReasonRunTime { get; protected set; }

		public abstract string GetHardwareId();

		protected abstract bool HasLicenseStateBeingTampered();

		protected abstract LicenseState CreateLicenseState();

		protected abstract bool VerifyXmlDocument(XmlDocument doc);

		public static bool IsDaylightTimeSavings()
		{
			return TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now);
		}

		/// <summary>
		/// Refuses a tampered usage state, then checks the licence file. Each check that gets past
		/// the tamper test counts as a use and is saved in the usage state.
		/// </summary>
		internal void Validate()
		{
			if (IsEmpty)
			{
				InvalidReason = "No license file found for " + type.FullName + ".";
				return;
			}

			LicenseState state = LocalState;

			if (!state.Load())
				state.FirstUse = DateTime.UtcNow;

			if (HasLicenseStateBeingTampered())
			{
				InvalidReason = InvalidReasonRunTime = "The license state has been tampered with.";
				return;
			}

			if (Check(licenseKey))
				state.LastIsGenuine = DateTime.UtcNow;

			state.Uses++;
			state.LastValidation = DateTime.UtcNow;
			state.IsDaylightSavingsTime = IsDaylightTimeSavings();
			state.Save();
		}

		/// <summary>
		/// Reads the licence XML and verifies its signature; only then are its flags taken. Returns
		/// whether the signature verified.
		/// </summary>
		internal bool Check(string xml)
		{
			var doc = new XmlDocument();

			try
			{
				doc.LoadXml(xml);
			}
			catch (XmlException exception)
			{
				InvalidReason = exception.Message;
				return false;
			}

			SerialNumber = GetValue(doc, "SerialNumber");

			if (!VerifyXmlDocument(doc))
				return false;

			DateTime expires;
			int version;
			Product = GetValue(doc, "Product");
			IsTrial = GetValue(doc, "Trial") == "true";
			IsExpired = DateTime.TryParse(GetValue(doc, "Expires"), CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out expires) && expires < DateTime.UtcNow;
			UnsupportedVersion = int.TryParse(GetValue(doc, "Version"), out version) && version < type.Assembly.GetName().Version.Major;
			IsValid = !IsExpired;

			if (IsExpired || UnsupportedVersion)
				InvalidReason = InvalidReasonRunTime = String.Format(IsExpired ? "License Key [{0}] has expired."
					: "License Key [{0}] does not cover this version.", SerialNumber);

			return true;
		}

		private static string GetValue(XmlDocument doc, string name)
		{
			XmlNode node = doc.DocumentElement.SelectSingleNode(name);

			return node == null ? null : node.InnerText;
		}

		public override void Dispose()
		{
		}
	}
}
