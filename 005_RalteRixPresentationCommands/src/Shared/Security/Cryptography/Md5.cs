/*
 * Hashes text as UTF-8 bytes with MD5 and returns the 16-byte digest as 32 uppercase hex
 * characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace RalteRix.Shared.Security.Cryptography
{
    public static class Md5
    {
        /// <summary>
        /// UTF-8 文本的 MD5，32 位大写十六进制
        /// </summary>
        public static string Encrypt32(string text)
        {
            return System.Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
