using System;
using System.Security.Cryptography;
using System.Text;

namespace Common
{
    /// <summary>
    /// Check codes for the official site.
    /// </summary>
    public class DataEncrypt
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("CheckKey");

        /// <summary>
        /// DES of the UTF-8 text, as hex digits so it can stand in a query string as it is.
        /// </summary>
        public static string DESEncode(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform encryptor = des.CreateEncryptor(Key, Key))
                return BitConverter.ToString(encryptor.TransformFinalBlock(data, 0, data.Length)).Replace("-", "");
        }
    }
}
