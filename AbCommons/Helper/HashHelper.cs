using System;
using System.Security.Cryptography;
using System.Text;

namespace AbCommons.Helper
{
    public static class HashHelper
    {
        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes as lower-case hex digits.
        /// </summary>
        public static string CreateMd5HexString(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }
}
