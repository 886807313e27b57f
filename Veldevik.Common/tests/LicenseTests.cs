using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Veldevik.Common.License;
using Xunit;

namespace Veldevik.Common.Tests
{
    public class LicenseTests : IDisposable
    {
        [LicenseProvider(typeof(NetLicenseProvider))]
        public class Licensed : Component
        {
            public Licensed()
            {
                LicenseManager.Validate(typeof(Licensed), this);
            }
        }

        /// <summary>
        /// A context that keeps saved keys as a host's licence resources do: per type, in the type's assembly.
        /// </summary>
        private class Context : LicenseContext
        {
            private readonly LicenseUsageMode mode;
            private readonly Dictionary<Type, string> keys = new Dictionary<Type, string>();

            public Context(LicenseUsageMode mode) { this.mode = mode; }

            public override LicenseUsageMode UsageMode => mode;

            public override string GetSavedLicenseKey(Type type, Assembly resourceAssembly) =>
                resourceAssembly == type.Assembly && keys.TryGetValue(type, out var key) ? key : null;

            public override void SetSavedLicenseKey(Type type, string key) => keys[type] = key;
        }

        /// <summary>
        /// Keeps the design-time licence it created last.
        /// </summary>
        private class Provider : NetLicenseProvider
        {
            public DesignTimeLicense Last;

            public override DesignTimeLicense CreateDesignTimeLicense(Type type, string fileName) =>
                Last = base.CreateDesignTimeLicense(type, fileName);
        }

        private readonly List<string> messages = new List<string>();
        private readonly string licenseFile = Path.Combine(
            Path.GetDirectoryName(typeof(Licensed).Assembly.Location), typeof(Licensed).FullName + ".lic");
        private readonly string stateFile;

        public LicenseTests()
        {
            LicenseDialog.ShowMessage = messages.Add;
            stateFile = new NetLicenseProvider().CreateDesignTimeLicense(typeof(Licensed), null).ConfigFileName;
        }

        public void Dispose()
        {
            LicenseDialog.ShowMessage = null;
            File.Delete(licenseFile);
            File.Delete(stateFile);
        }

        private static string LicenseXml(string serialNumber) =>
            "<License><SerialNumber>" + serialNumber + "</SerialNumber><Product>P</Product><Trial>true</Trial></License>";

        [Fact]
        public void RunTimeRefusesMissingAndInvalidKeys()
        {
            var e = Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(Licensed)));
            Assert.Contains("No License Key", e.Message);

            var context = new Context(LicenseUsageMode.Runtime);
            context.SetSavedLicenseKey(typeof(Licensed), "not a key");
            e = Assert.Throws<LicenseException>(() => LicenseManager.CreateWithContext(typeof(Licensed), context));
            Assert.Contains("Invalid License Key", e.Message);
            Assert.Equal("Veldevik: Invalid License Key", messages[messages.Count - 1]);
        }

        [Fact]
        public void DesignTimeRefusesUnverifiedLicenseAndTamperedState()
        {
            var provider = new NetLicenseProvider();
            var context = new Context(LicenseUsageMode.Designtime);
            File.WriteAllText(licenseFile, LicenseXml("S-1"));
            var e = Assert.Throws<LicenseException>(() => provider.GetLicense(context, typeof(Licensed), null, true));
            Assert.Equal("License Key [S-1] is invalid.", e.Message);
            Assert.Equal(e.Message, messages[0]);

            // Signed with a key pair of the test's own: the signature is sound, yet the product's key refuses it.
            var doc = new XmlDocument();
            doc.LoadXml(LicenseXml("S-2"));
            var ownKey = RSA.Create();
            var signed = new SignedXml(doc) { SigningKey = ownKey };
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            File.WriteAllText(licenseFile, doc.OuterXml);
            e = Assert.Throws<LicenseException>(() => provider.GetLicense(context, typeof(Licensed), null, true));
            Assert.Equal("License Key [S-2] is invalid.", e.Message);
            Assert.Null(provider.GetLicense(context, typeof(Licensed), null, false));
            Assert.Null(context.GetSavedLicenseKey(typeof(Licensed), typeof(Licensed).Assembly));

            var license = provider.CreateDesignTimeLicense(typeof(Licensed), licenseFile);
            Assert.True(license.LocalState.Load());
            Assert.Equal(3, license.LocalState.Uses);
            Assert.Equal(DateTime.UtcNow.Date, license.LocalState.LastValidation);
            license.LocalState.LastValidation = DateTime.UtcNow.AddDays(2);
            Assert.True(license.LocalState.Save());
            e = Assert.Throws<LicenseException>(() => provider.GetLicense(context, typeof(Licensed), null, true));
            Assert.Contains("tampered", e.Message);
        }

        [Fact]
        public void SavedKeyIsEncodedAndFoundForTheType()
        {
            File.WriteAllText(licenseFile, LicenseXml("S-3"));
            var provider = new Provider();
            string key = provider.CreateDesignTimeLicense(typeof(Licensed), licenseFile).LicenseKey;
            Assert.DoesNotContain("S-3", key);

            var context = new Context(LicenseUsageMode.Runtime);
            context.SetSavedLicenseKey(typeof(Licensed), key);
            Assert.Throws<LicenseException>(() => provider.GetLicense(context, typeof(Licensed), null, true));
            Assert.Equal("S-3", provider.Last.SerialNumber);
            Assert.Equal("Invalid License Key", provider.Last.InvalidReasonRunTime);
        }
    }
}
