/*
 * Builds a machine identifier from two WMI readings: the system drive's volume serial number and
 * the first baseboard serial number. The two are joined with no separator, hashed, and the hash is
 * returned as a Base64 string. Each reading swallows any failure and falls back to an empty
 * string, so a missing reading does not make GetHardwareId fail.
 */
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Veldevik.Common.License
{
    internal static class HardwareProfile
    {
        private static String HardDriveSerialNumber
        {
            get
            {
                try
                {
                // The first two characters of the system directory give the drive, e.g.
                // "C:\Windows\system32" becomes "C:", which is the form used in the DeviceID key.
                String drive = Environment.SystemDirectory.Substring(0, 2);

                ManagementObject disk = new ManagementObject(
                    "Win32_LogicalDisk.DeviceID=\"" + drive + "\"");

                return disk.GetPropertyValue("VolumeSerialNumber").ToString();
                }
                catch
                {
                    return String.Empty;
                }
            }
        }

        private static String ProcessorSerialNumber
        {
            get
            {
                try
                {
                    ManagementObjectSearcher searcher =
                        new ManagementObjectSearcher("SELECT * FROM Win32_baseboard");
                    ManagementObjectCollection collection = searcher.Get();

                    // Only the first returned row is used. With no rows the loop ends and the
                    // empty string below is returned.
                    foreach (ManagementObject obj in collection)
                    {
                        string serialNumber = obj.GetPropertyValue("SerialNumber").ToString();
                        return serialNumber;
                    }
                }
                catch
                {
                    return String.Empty;
                }
                return String.Empty;
            }
        }

        public static String GetHardwareId()
        {
            String strProfile = HardDriveSerialNumber + ProcessorSerialNumber;

            HashAlgorithm hashAlgorithm = HashAlgorithm.Create(
                "System.Security.Cryptography.HashAlgorithm")
                ;
            Byte[] encodeBuffer = Encoding.UTF8.GetBytes(strProfile);
            Byte[] hashBuffer = hashAlgorithm.ComputeHash(encodeBuffer);
            return Convert.ToBase64String(hashBuffer);
        }
    }
}
