// Stands in for: the maker's native payment-encryption library (RsaHelper), which seals a pay
// request with the payment server's key before it is posted to that server.
// Plain stand-in: the key can't be had here, so the request is carried Base64-encoded, not
// encrypted, and the version names this stand-in. Only the members the code calls.
using System;
using System.Text;

namespace EVMETOR
{
    /// <summary>支付请求加密</summary>
    public static class RsaHelper
    {
        /// <summary>加密库版本，写入 buffer（至多 size 个字符）</summary>
        public static void GetVer(StringBuilder buffer, int size)
        {
            Write(buffer, "stand-in-1", size);
        }

        /// <summary>请求数据（换行分隔的字段）编码后写入 buffer（至多 size 个字符）</summary>
        public static void GetEnc(string text, StringBuilder buffer, int size)
        {
            Write(buffer, Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty)), size);
        }

        private static void Write(StringBuilder buffer, string value, int size)
        {
            buffer.Clear();
            buffer.Append(value.Length > size ? value.Substring(0, size) : value);
        }
    }
}
