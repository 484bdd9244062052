using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 许可报文的签名校验与 AES 加解密
    /// </summary>
    public static class SignatureTool
    {
        /// <summary>
        /// 用 RSA 公钥校验签名。publicKeyPem 为公钥（PEM 正文或带头尾的 PEM，keyFromFile 为 true 时为 PEM 文件路径），
        /// sign 为 Base64 签名，signType 为摘要算法（SHA1、SHA256）
        /// </summary>
        public static bool RSACheckContent(string signContent, string sign, string publicKeyPem, string charset, string signType, bool keyFromFile)
        {
            try
            {
                string pem = keyFromFile ? File.ReadAllText(publicKeyPem) : publicKeyPem;
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.PersistKeyInCsp = false;
                    rsa.LoadPublicKeyPEM(pem);
                    byte[] data = Encoding.GetEncoding(charset).GetBytes(signContent);
                    return rsa.VerifyData(data, CryptoConfig.MapNameToOID(signType), Convert.FromBase64String(sign));
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// AES（CBC，PKCS7）加密，返回 Base64；密钥与向量按 charset 编码取字节
        /// </summary>
        public static string AESEncrypt(string content, string charset, string key, string iv)
        {
            Encoding enc = Encoding.GetEncoding(charset);
            using (Aes aes = CreateAes(enc, key, iv))
            using (ICryptoTransform t = aes.CreateEncryptor())
            {
                byte[] plain = enc.GetBytes(content);
                return Convert.ToBase64String(t.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// AES（CBC，PKCS7）解密 Base64 密文
        /// </summary>
        public static string AESDecrypt(string content, string charset, string key, string iv)
        {
            Encoding enc = Encoding.GetEncoding(charset);
            using (Aes aes = CreateAes(enc, key, iv))
            using (ICryptoTransform t = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(content);
                return enc.GetString(t.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes CreateAes(Encoding enc, string key, string iv)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = enc.GetBytes(key);
            aes.IV = enc.GetBytes(iv);
            return aes;
        }

        /// <summary>
        /// 载入 X.509 SubjectPublicKeyInfo 格式的 RSA 公钥（PEM，可带或不带 BEGIN/END 行）
        /// </summary>
        public static void LoadPublicKeyPEM(this RSACryptoServiceProvider rsa, string pem)
        {
            StringBuilder body = new StringBuilder();
            foreach (string line in pem.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!line.StartsWith("-----")) body.Append(line.Trim());
            }
            RsaKeyParameters key = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(body.ToString()));
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters(key));
        }
    }
}
