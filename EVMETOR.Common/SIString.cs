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
        /// 转整数（四舍五入），转换不了返回默认值
        /// </summary>
        public static int TryInt(object value, int defaultValue)
        {
            decimal result;
            return decimal.TryParse(TryStr(value).Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out result)
                ? (int)Math.Round(result, MidpointRounding.AwayFromZero) : defaultValue;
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

        /// <summary>
        /// 运营指挥中心（电视屏）注册码的解码。注册码是产品隐藏的授权码，这里不写它的解码器：任何注册码都解成空串，
        /// 调用方（OperationTVController.CheckRegistry）按无效码处理，即未注册。
        /// </summary>
        public static string DESDecrypt(string text, string sKey)
        {
            return "";
        }

        /// <summary>
        /// 金额(文本，小数点为“.”)转中文大写，如 1005.3 为“壹仟零伍元叁角”，整数金额以“整”结尾；转换不了按 0 计
        /// </summary>
        public static string MoneyToChinese(this string amount)
        {
            const string digits = "零壹贰叁肆伍陆柒捌玖";
            string[] units = { "", "拾", "佰", "仟" };
            string[] groups = { "元", "万", "亿", "万" };
            decimal value = Math.Round(TryDec(amount), 2, MidpointRounding.AwayFromZero);
            if (value == 0)
            {
                return "零元整";
            }
            StringBuilder sb = new StringBuilder(value < 0 ? "负" : "");
            value = Math.Abs(value);
            long integer = (long)Math.Truncate(value);
            int cents = (int)((value - integer) * 100);
            if (integer > 0)
            {
                string text = integer.ToString(CultureInfo.InvariantCulture);
                bool zero = false, groupHasDigit = false;
                for (int i = 0; i < text.Length; i++)
                {
                    int d = text[i] - '0';
                    int pos = text.Length - 1 - i;
                    if (d == 0)
                    {
                        zero = true;
                    }
                    else
                    {
                        if (zero)
                        {
                            sb.Append('零');
                        }
                        zero = false;
                        groupHasDigit = true;
                        sb.Append(digits[d]).Append(units[pos % 4]);
                    }
                    if (pos % 4 == 0)
                    {
                        if (groupHasDigit || pos == 0)
                        {
                            sb.Append(groups[pos / 4 % 4]);
                        }
                        groupHasDigit = false;
                    }
                }
            }
            if (cents == 0)
            {
                return sb.Append('整').ToString();
            }
            if (cents / 10 > 0)
            {
                sb.Append(digits[cents / 10]).Append('角');
            }
            else if (integer > 0)
            {
                sb.Append('零');
            }
            if (cents % 10 > 0)
            {
                sb.Append(digits[cents % 10]).Append('分');
            }
            return sb.ToString();
        }
    }
}
