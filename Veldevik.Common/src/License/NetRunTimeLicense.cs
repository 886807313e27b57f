/*
 * Runtime license that passes all its values to the base class and hands out its key encrypted
 * through LicenseEncoder, as the design-time license does.
 */
using System;

namespace Veldevik.Common.License
{
	public class NetRunTimeLicense : RunTimeLicense
	{
		public NetRunTimeLicense(
			Type type,
			string product,
			bool isTrial,
			bool isValid,
			bool unsupportedVersion,
			string invalidReason)			: base(type, product, isTrial, isValid, unsupportedVersion, invalidReason)
		{
		}

		public override string LicenseKey
		{
			get
			{
				return LicenseEncoder.Encrypt(base.LicenseKey);
			}
		}
	}
}
