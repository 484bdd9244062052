using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 日期时间 JSON 转换：yyyy-MM-dd HH:mm:ss，空串读为 null
    /// </summary>
    public class EvmetorDateTimeConverter : IsoDateTimeConverter
    {
        public EvmetorDateTimeConverter()
        {
            DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        }
    }

    /// <summary>
    /// 日期 JSON 转换：yyyy-MM-dd，空串读为 null
    /// </summary>
    public class EvmetorDateTimeYMDConverter : IsoDateTimeConverter
    {
        public EvmetorDateTimeYMDConverter()
        {
            DateTimeFormat = "yyyy-MM-dd";
        }
    }

    /// <summary>
    /// 金额/数量 JSON 转换：写出时去掉小数尾部的 0（12.5000 写为 12.5），
    /// 读入时接受数字或数字串，空串读为 null（可空类型）或 0
    /// </summary>
    public class EvmetorDecimalConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(decimal) || objectType == typeof(decimal?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            // 除以 1.000…（28 位）得到同值而不带尾部 0 的 decimal
            decimal d = Convert.ToDecimal(value, CultureInfo.InvariantCulture) / 1.0000000000000000000000000000m;
            writer.WriteRawValue(d.ToString(CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            bool nullable = objectType == typeof(decimal?);
            if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.Undefined)
            {
                if (nullable) return null;
                return 0m;
            }
            if (reader.TokenType == JsonToken.String)
            {
                string s = ((string)reader.Value).Trim();
                if (s.Length == 0)
                {
                    if (nullable) return null;
                    return 0m;
                }
                return decimal.Parse(s, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
            if (reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.Float)
            {
                return Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
            }
            throw new JsonSerializationException(string.Format("无法将 {0} 转换为数值", reader.TokenType));
        }
    }
}
