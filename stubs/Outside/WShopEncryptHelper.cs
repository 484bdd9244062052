// Stands in for: WShopEncryptHelper, the WeChat micro-shop library's password cipher (the shop server's scheme and
// key, which can't be had here). Plain stand-in: it holds no scheme and no key, so every decryption fails with the
// CryptographicException that its caller (WxdController) answers as "密码解密失败".
using System.Security.Cryptography;

namespace EVMETOR.Common
{
    public static class WShopEncryptHelper
    {
        public static string Decrypt(string cipherText, string key)
        {
            throw new CryptographicException("the micro-shop cipher is not available here");
        }
    }
}
