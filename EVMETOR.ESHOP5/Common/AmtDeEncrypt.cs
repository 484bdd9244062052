using System;
using System.Globalization;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 储值余额的存储编码（t_rm_vip_info.residual_amt）：金额文本的 UTF-8 字节转 Base64，
    /// 与 EVMETOR.Common.SIString.SaveEncrypt 相同
    /// </summary>
    public static class AmtDeEncrypt
    {
        public static string Encrypt(string amount)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(amount ?? string.Empty));
        }

        /// <summary>
        /// 读回金额；空值为 0
        /// </summary>
        public static decimal Decrypt(string stored)
        {
            if (string.IsNullOrEmpty(stored)) return 0;
            string text = Encoding.UTF8.GetString(Convert.FromBase64String(stored));
            return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
        }
    }
}
