using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 参考信息(ReferenceInfoDTO.ReferenceInfo)中各项的键
    /// </summary>
    public static class MallConstant
    {
        /// <summary>
        /// 库存参考项的键：FromShop 为调出门店
        /// </summary>
        public static readonly Dictionary<string, string> StockkeyMap = new Dictionary<string, string>
        {
            { "FromShop", "from_shop" }
        };
    }
}
