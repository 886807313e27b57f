namespace Veldevik.Common.License
{
	/// <summary>
	/// Licensing of the suite's components; its assembly's version names the installation.
	/// </summary>
	public static class ComponentLicenseManager
	{
	}
}
