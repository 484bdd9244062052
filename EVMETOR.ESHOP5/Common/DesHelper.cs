using System;
using System.Security.Cryptography;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 上报报文的 DES 加密（CBC，PKCS7）：密钥与向量取密钥文本 UTF-8 字节的前 8 字节，不足补 0；密文为 Base64
    /// </summary>
    public static class DesHelper
    {
        public static string DESEncrypt(string text, string key)
        {
            byte[] keyBytes = new byte[8];
            byte[] raw = Encoding.UTF8.GetBytes(key ?? string.Empty);
            Array.Copy(raw, keyBytes, Math.Min(raw.Length, keyBytes.Length));
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform t = des.CreateEncryptor(keyBytes, keyBytes))
            {
                byte[] input = Encoding.UTF8.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(t.TransformFinalBlock(input, 0, input.Length));
            }
        }
    }
}
