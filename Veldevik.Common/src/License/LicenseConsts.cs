namespace Veldevik.Common.License
{
	/// <summary>
	/// Constants of the licence check.
	/// </summary>
	public static class LicenseConsts
	{
		/// <summary>
		/// The RSA public key that every licence signature must verify against. Its private half is
		/// kept nowhere.
		/// </summary>
		public const string PublicKey = "<RSAKeyValue><Modulus>oRI/k0shFZJ+IxBNQuUPEmCK+M3yWPt7F4UWu/cdfAg6tmtHotIPgk4IQTRTaibE2v5DcDeCNzZq895mEUTRwWh5RWiQxThqE2+CEQCuaxPT2gqzcaZMdbpLmmCWPrpOWrY1QFr0WawcbwwxfekqCTYW1LUfLzJVMtqa1WfcK9Mo8FiD5avRdh2lJewtk7uoY3zJTSQl0MMFotcZhTKRlFECluSpmU6LuGUT4uICEn+OUwemSpeUByqRuc3/UeyVanTs49Cn3rHajHBM5sYMdKwgLU7cwHi4L8um2/iDJOPvA9aGTV6eTgzOj1J8G1oJtU2b/xdyFqqVbZZGyC9LYQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
	}
}
