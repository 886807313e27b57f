/*
 * Finds the install folder of the suite whose major version matches that of
 * ComponentLicenseManager's assembly, by reading the machine-wide registry. A missing version,
 * InstallLocations key, matching subkey, subkey handle or ProgramFiles value each ends the search
 * with a failed result and a message. Otherwise the ProgramFiles path comes back as a
 * DirectoryInfo.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common.License;

namespace Veldevik.Common.License
{
    public static class InstallationLocationDetector
    {

        public static Result<DirectoryInfo> GetInstallationLocationForCurrentVersion()
        {
            // On a 64-bit system the lookup goes under SOFTWARE\Wow6432Node\ instead of directly
            // under SOFTWARE\.
            string key = @"SOFTWARE\" +
                (Environment.Is64BitOperatingSystem ? @"Wow6432Node\" : "");

            var assembly = typeof(ComponentLicenseManager).Assembly;
            var assemblyVersion = assembly.GetName().Version;

            if (assemblyVersion == null)
                return Result.Fail<DirectoryInfo>("Assembly has no version: " + assembly.FullName);

            Int32 majorVersion = assemblyVersion.Major;

            using (var studioCuKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey
                                     (key + @"VeldeVik Software\Studio\InstallLocations\", false))
            {
                if (studioCuKey == null)
                    return Result.Fail<DirectoryInfo>("Unable to find existing installation location.");

                //we have an existing studio (maybe ourselves!)

                var versionKey
                    = studioCuKey.GetSubKeyNames()
                                 .Where(x => Int32.TryParse(x, out var version) && version == majorVersion)
                                 .FirstOrDefault();

                // versionKey is the first subkey whose name parses to the major number.
                // Non-numeric names are skipped, and a name such as "07" also counts as 7; null
                // means no subkey matched.
                if (versionKey == null)
                    return Result.Fail<DirectoryInfo>("Unable to find existing installation location.");


                using (var locationKey = studioCuKey.OpenSubKey(versionKey, false))
                {
                    if (locationKey == null)
                        return Result.Fail<DirectoryInfo>("Unable to open locations key.");

                    var installPath = (string) locationKey.GetValue("ProgramFiles");

                    if (installPath == null)
                        return Result.Fail<DirectoryInfo>("Unable to get ProgramFiles value.");

                    return Result.Ok(new DirectoryInfo(installPath));
                }
            }
        }


    }
}
