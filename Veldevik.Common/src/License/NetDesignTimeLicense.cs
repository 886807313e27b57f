/*
 * Design-time license for .NET. It hands out its key encrypted through LicenseEncoder, takes the
 * hardware id from HardwareProfile and checks a license XML document's signature against an RSA
 * public key. It treats a stored last-validation time that lies in the future as tampering. The
 * nested state class keeps first use, last validation, last genuine check, a daylight-saving flag
 * and a use count as XML. It encrypts that XML with DPAPI for the current user and stores it in
 * the license's config file.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.ComponentModel;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System;
using Veldevik.Common;
using System.CodeDom.Compiler;
using System.Security.Policy;
using Veldevik.Common.Collections;

namespace Veldevik.Common.License
{
	internal class NetDesignTimeLicense : DesignTimeLicense
	{
		public NetDesignTimeLicense(
			ComponentLicenseProvider provider,
			Type type,
			string fileName)
			: base(provider, type, fileName)
		{
		}

		public override string LicenseKey
		{
			get
			{
				return LicenseEncoder.Encrypt(base.LicenseKey);
			}
		}

		public override string GetHardwareId()
		{
			return HardwareProfile.GetHardwareId();
		}

		/// <summary>
		/// Reports tampering only when the stored LastValidation is later than the current UTC time
		/// and the daylight-saving flag is the same now as when it was saved. A one-hour shift
		/// across a daylight-saving change therefore does not count. A loaded LastValidation holds
		/// only a date, so it counts as future only when that date's midnight is after now.
		/// </summary>
		protected override bool HasLicenseStateBeingTampered()
		{
			bool hasBeenTampered = false;
			var now = DateTime.UtcNow;
			LicenseState state = this.LocalState;

			if (state == null)
				throw new InvalidOperationException();

			bool isDaylightSavingsTime = DesignTimeLicense.IsDaylightTimeSavings();

			if (state.LastValidation > now && isDaylightSavingsTime == state.IsDaylightSavingsTime)
			{
				hasBeenTampered = true;
			}

			return hasBeenTampered;
		}

		protected override LicenseState CreateLicenseState()
		{
			return new NetFrameworkLicenseState(this);
		}

		/// <summary>
		/// Returns true only when the signature checks. A failed check, including a document with
		/// no Signature element, fills both reason strings. An exception, for example from loading
		/// the public key, sets only InvalidReason, to its message.
		/// </summary>
		protected override bool VerifyXmlDocument(XmlDocument doc)
		{
			var returnValue = false;

			try
			{
				var key = RSA.Create();
				key.FromXmlString(LicenseConsts.PublicKey);

				if (VerifyXmlDocument(key, doc))
				{
					returnValue = true;
				}
				else
				{
					InvalidReason = String.Format(
						"License Key [{0}] is invalid.", SerialNumber);

					InvalidReasonRunTime = "Invalid License Key";
				}
			}
			catch (Exception exception)
			{
				InvalidReason = exception.Message;
				Debug.WriteLine(exception.ToString());
			}

			return returnValue;
		}

		/// <summary>
		/// Uses the first Signature element anywhere in the document. With none, nodeList[0] is
		/// null, LoadXml throws and false is returned. CheckSignature verifies against the supplied
		/// key, not against a key carried in the signature.
		/// </summary>
		private bool VerifyXmlDocument(System.Security.Cryptography.RSA key, XmlDocument doc)
		{
			SignedXml signedXml = new SignedXml(doc);
			try
			{
				XmlNodeList nodeList = doc.GetElementsByTagName("Signature");
				XmlNode node = nodeList[0];
				signedXml.LoadXml((XmlElement)node);
			}
			catch
			{
				return false;
			}

			return signedXml.CheckSignature(key);
		}

		public class NetFrameworkLicenseState : LicenseState
		{
			private static readonly Encoding Utf8Encoder = Encoding.GetEncoding(
				"UTF-8",
				new EncoderReplacementFallback(string.Empty),
				new DecoderExceptionFallback());

			public NetFrameworkLicenseState(DesignTimeLicense license)
				: base(license)
			{
			}

			/// <summary>
			/// Reads the config file, decrypts it with DPAPI for the current user, turns the bytes
			/// back into UTF-16 text and reads five elements by name. Persistent becomes true only
			/// when all of this succeeds. A missing or empty file, a decryption error or a missing
			/// or unparsable element returns false with Persistent false. Fields assigned before a
			/// failing parse keep their new values.
			/// </summary>
			public override bool Load()
			{
				try
				{
					var buffer = LoadFile();

					if (buffer.Length != 0)
					{
						var decryptedBuffer = System.Security.Cryptography.ProtectedData.Unprotect(
							buffer, null,
							System.Security.Cryptography.DataProtectionScope.CurrentUser);

						var licenseStateXml = this.GetString(decryptedBuffer);

						var doc = new XmlDocument();
						doc.LoadXml(licenseStateXml);

						var xmlElement = doc.DocumentElement;

						this.FirstUse = DateTime.Parse(xmlElement.SelectSingleNode("FirstUse").InnerText);
						this.LastValidation = DateTime.Parse(xmlElement.SelectSingleNode("LastValidation").InnerText);
						this.LastIsGenuine = DateTime.Parse(xmlElement.SelectSingleNode("LastIsGenuine").InnerText);
						this.IsDaylightSavingsTime = bool.Parse(xmlElement.SelectSingleNode("IsDaylightSavingsTime").InnerText);
						this.Uses = int.Parse(xmlElement.SelectSingleNode("Uses").InnerText);

						this.Persistent = true;

						return true;
					}
					else
					{
						this.Persistent = false;

						return false;
					}
				}
				catch (Exception)
				{
					this.Persistent = false;

					return false;
				}
			}

			/// <summary>
			/// Serialises the state, turns it into UTF-16 bytes, encrypts them with DPAPI for the
			/// current user and writes the result. Any exception returns false and leaves
			/// Persistent unchanged.
			/// </summary>
			public override bool Save()
			{
				try
				{
					var licenseStateXml = GetLicenseStateXml();
					var buffer = GetBytes(licenseStateXml);
					var encryptedBuffer = System.Security.Cryptography.ProtectedData.Protect(
						buffer, null,
						System.Security.Cryptography.DataProtectionScope.CurrentUser);

					var encryptedXml = GetString(encryptedBuffer);

					SaveFile(encryptedBuffer);

					this.Persistent = true;

					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}

			/// <summary>
			/// Numbers are written without zero padding. Only LastIsGenuine keeps hours, minutes
			/// and seconds, so FirstUse and LastValidation lose their time of day on a round trip.
			/// Element order does not matter to Load, which looks each one up by name.
			/// bool.ToString gives True or False, which bool.Parse reads back.
			/// </summary>
			private string GetLicenseStateXml()
			{
				StringBuilder s = new StringBuilder();

				s.Append("<xml>");
				s.Append("<FirstUse>");
				s.Append(this.FirstUse.Year.ToString() + "-" + this.FirstUse.Month.ToString() + "-" + this.FirstUse.Day.ToString());
				s.Append("</FirstUse>");
				s.Append("<LastValidation>");
				s.Append(this.LastValidation.Year.ToString() + "-" + this.LastValidation.Month.ToString() + "-" + this.LastValidation.Day.ToString());
				s.Append("</LastValidation>");
				s.Append("<IsDaylightSavingsTime>");
				s.Append(this.IsDaylightSavingsTime.ToString());
				s.Append("</IsDaylightSavingsTime>");
				s.Append("<Uses>");
				s.Append(this.Uses.ToString());
				s.Append("</Uses>");
				s.Append("<LastIsGenuine>");
				s.Append(this.LastIsGenuine.Year.ToString() + "-" + this.LastIsGenuine.Month.ToString() + "-" + this.LastIsGenuine.Day.ToString() + " " + this.LastIsGenuine.Hour.ToString() + ":" + this.LastIsGenuine.Minute.ToString() + ":" + this.LastIsGenuine.Second.ToString());
				s.Append("</LastIsGenuine>");
				s.Append("</xml>");

				return s.ToString();
			}

			/// <summary>
			/// Returns an empty array when the license is empty or the file does not exist. Load
			/// treats that as no saved state.
			/// </summary>
			private byte[] LoadFile()
			{
				var buffer = new byte[0];

				if (!this.License.IsEmpty)
				{
					string st = string.Empty;

					var fileName = this.License.ConfigFileName;

					if (File.Exists(fileName))
					{
						var file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
						var reader = new BinaryReader(file);

						buffer = reader.ReadBytes((int)file.Length);
						file.Close();
						reader.Close();

						st = System.Text.Encoding.Default.GetString(buffer);
					}
				}

				return buffer;
			}

			/// <summary>
			/// Locks on the license object so that two saves through this method do not write at
			/// once. Creates the directory if needed and overwrites the file. A null directory
			/// name, as for a root path, throws, and Save then returns false.
			/// </summary>
			private void SaveFile(byte[] content)
			{
				lock (this.License)
				{
					if (!this.License.IsEmpty)
					{
						var fileName = this.License.ConfigFileName;
						var directoryPath = Path.GetDirectoryName(fileName);

						if (directoryPath == null)
							throw new Exception();

						if (!Directory.Exists(directoryPath))
							Directory.CreateDirectory(directoryPath);

						var file = new FileStream(fileName, FileMode.Create);

						var writer = new BinaryWriter(file);
						writer.Write(content);
						file.Close();
						writer.Close();
					}
				}
			}

			/// <summary>
			/// Copies the UTF-16 code units raw, two bytes each in machine byte order, so a
			/// 5-character string gives 10 bytes.
			/// </summary>
			private byte[] GetBytes(string str)
			{
				var buffer = new byte[str.Length * 2];

				System.Buffer.BlockCopy(str.ToCharArray(), 0, buffer, 0, buffer.Length);

				return buffer;
			}

			/// <summary>
			/// Reverses GetBytes and expects an even byte count. With an odd count, BlockCopy is
			/// asked for more bytes than the char array holds and throws.
			/// </summary>
			private string GetString(byte[] bytes)
			{
				var chars = new char[bytes.Length / 2];

				System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);

				return new string(chars);
			}
		}
	}
}
