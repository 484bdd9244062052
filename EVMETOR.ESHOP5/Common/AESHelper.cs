using System;
using System.Security.Cryptography;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 接口报文的 AES 解密：AES-256（ECB，PKCS7），密钥取文本的 UTF-8 字节，不足 32 字节补 0，超出截断；密文为 Base64
    /// </summary>
    public static class AESHelper
    {
        public static string Decrypt(string cipherText, string key)
        {
            byte[] keyBytes = new byte[32];
            byte[] raw = Encoding.UTF8.GetBytes(key ?? string.Empty);
            Array.Copy(raw, keyBytes, Math.Min(raw.Length, keyBytes.Length));
            using (Aes aes = Aes.Create())
            {
                aes.Key = keyBytes;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform t = aes.CreateDecryptor())
                {
                    byte[] cipher = Convert.FromBase64String(cipherText);
                    return Encoding.UTF8.GetString(t.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
        }
    }
}
