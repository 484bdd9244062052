using System;

namespace EVMETOR.ESHOP5.Common.Attributes
{
    /// <summary>
    /// 数值字段的精度：总位数与小数位数，如 Precision(16, 4)
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PrecisionAttribute : Attribute
    {
        public PrecisionAttribute(int precision, int scale)
        {
            Precision = precision;
            Scale = scale;
        }

        public int Precision { get; private set; }

        public int Scale { get; private set; }
    }
}
