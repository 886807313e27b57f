/*
 * Turns license text into Base64 DES ciphertext and back, using one fixed eight-byte key that also
 * serves as the IV. Text is handled as ASCII both ways, so only ASCII text survives a round trip.
 * Any exception is written to the debug output and then yields an empty string, which callers
 * cannot tell apart from a decrypted empty text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;

namespace Veldevik.Common.License
{
    internal class LicenseEncoder
    {
        private static readonly byte[] EncryptionKeyBytes = Encoding.ASCII.GetBytes("CHANGEME");

        public static string Encrypt(string text)
        {
            try
            {
                byte[] inputbyteArray = Encoding.ASCII.GetBytes(text);

                var des = DES.Create();

                var encryptor = des.CreateEncryptor(EncryptionKeyBytes, EncryptionKeyBytes);

                CryptoStreamMode mode = CryptoStreamMode.Write;

                var memStream = new MemoryStream();

                var cryptoStream = new CryptoStream(memStream, encryptor, mode);

                cryptoStream.Write(inputbyteArray, 0, inputbyteArray.Length);

                // FlushFinalBlock writes the last, padded block. DES.Create defaults to PKCS7
                // padding, so a 5-byte text becomes 8 bytes of ciphertext and an 8-byte text
                // becomes 16.
                cryptoStream.FlushFinalBlock();

                byte[] output = new byte[memStream.Length];

                // Writing left the position at the end, so it is rewound before the whole
                // ciphertext is copied out.
                memStream.Position = 0;

                memStream.Read(output, 0, output.Length);

                string result = Convert.ToBase64String(output);

                return result;
            }
            catch(Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                return string.Empty;
            }
        }

        public static string Decrypt(string encryptedText)
        {
            try
            {
                // Text that is not valid Base64, or ciphertext whose padding fails to check,
                // throws and ends in the catch.
                byte[] inputbyteArray = Convert.FromBase64String(encryptedText);

                var rijndael2 = DES.Create();

                var decryptor = rijndael2.CreateDecryptor(EncryptionKeyBytes, EncryptionKeyBytes);

                CryptoStreamMode mode = CryptoStreamMode.Write;

                var memStream = new MemoryStream();

                var cryptoStream = new CryptoStream(memStream, decryptor, mode);

                cryptoStream.Write(inputbyteArray, 0, inputbyteArray.Length);

                cryptoStream.FlushFinalBlock();

                Byte[] output = new Byte[memStream.Length];

                memStream.Position = 0;

                memStream.Read(output, 0, output.Length);

                string result = Encoding.ASCII.GetString(output);

                return result;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                return string.Empty;
            }
        }
    }
}
