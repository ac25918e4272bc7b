/*
 * Cryptographic hash helper: the providers store keys over 1024 UTF-8 bytes under this hash.
 */
using System.Security.Cryptography;
using System.Text;

namespace Mirinex.Crypto
{
    public static class Hash
    {
        /// <summary>
        /// SHA-256 of the UTF-8 bytes of the text, as base64.
        /// </summary>
        public static string ComputeHashToBase64(string text)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
