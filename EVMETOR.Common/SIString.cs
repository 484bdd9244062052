using System;
using System.Globalization;
using System.Text;

namespace EVMETOR.Common
{
    /// <summary>
    /// 字符串与数据库值的安全转换：取不到或转换不了时返回默认值，不抛异常
    /// </summary>
    public static class SIString
    {
        /// <summary>
        /// 转字符串，null 与 DBNull 返回默认值
        /// </summary>
        public static string TryStr(this object value, string defaultValue = "")
        {
            return value == null || value == DBNull.Value ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 转数值（小数点为“.”），转换不了返回 0
        /// </summary>
        public static decimal TryDec(this object value)
        {
            decimal result;
            return decimal.TryParse(TryStr(value).Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// 转数值（小数点为“.”），转换不了返回默认值
        /// </summary>
        public static decimal TryDec(object value, decimal defaultValue)
        {
            decimal result;
            return decimal.TryParse(TryStr(value).Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// 转整数（四舍五入），转换不了返回 0
        /// </summary>
        public static int TryInt(this object value)
        {
            return (int)Math.Round(TryDec(value), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 转长整数（四舍五入），转换不了返回 0
        /// </summary>
        public static long TryLong(this object value)
        {
            return (long)Math.Round(TryDec(value), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 转日期，转换不了返回 null
        /// </summary>
        public static DateTime? TryDateTime(this object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            DateTime result;
            return DateTime.TryParse(TryStr(value), out result) ? result : (DateTime?)null;
        }

        /// <summary>
        /// 转日期，转换不了返回默认值
        /// </summary>
        public static DateTime TryDateTime(this object value, DateTime defaultValue)
        {
            return TryDateTime(value) ?? defaultValue;
        }

        /// <summary>
        /// 储值余额的存储编码（t_rm_vip_info.residual_amt）：金额文本的 UTF-8 字节转 Base64。
        /// 数据库函数 dbo.fn_get_residual_amt 读回时须按同一编码解码。
        /// </summary>
        public static string SaveEncrypt(string amount)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(amount ?? ""));
        }
    }
}
