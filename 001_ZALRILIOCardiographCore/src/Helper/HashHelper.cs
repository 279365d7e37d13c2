/*
 * Extension method that replaces a non-empty string with the uppercase hexadecimal MD5 digest of
 * its ASCII bytes.
 */
using System.Security.Cryptography;
using System.Text;

namespace ZALRILIO.Cardiograph.Core.Helper
{
    internal static class HashHelper
    {
        internal static string CreateMD5(this string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // Use input string to calculate MD5 hash
                using (MD5 md5 = MD5.Create())
                {
                    byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                    byte[] hashBytes = md5.ComputeHash(inputBytes);
                    // Convert the byte array to hexadecimal string.
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hashBytes.Length; i++)
                    {
                        // X2 gives two uppercase hex digits per byte, so the 16-byte digest
                        // becomes a 32-character string.
                        sb.Append(hashBytes[i].ToString("X2"));
                    }
                    return sb.ToString();
                }
            }
            // Null and empty strings skip hashing, so a property set to null stays null.
            return input;
        }
    }
}
