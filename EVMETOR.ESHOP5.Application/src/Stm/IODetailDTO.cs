using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// IODetailsDTO对象比较器
    /// </summary>
    public class IODetailsDTOComparer : IEqualityComparer<IODetailDTO>
    {
        /// <summary>
        /// 比较两个IODetailDTO业务流水是否相等
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(IODetailDTO x, IODetailDTO y)
        {
            // Two details count as equal when their flow_id values match; every other field is
            // ignored.
            return x.flow_id == y.flow_id;
        }

        /// <summary>
        /// 获取IODetailDTO业务流水HashCode值
        /// </summary>
        /// <param name="obj">业务流水</param>
        /// <returns>HashCode值</returns>
        public int GetHashCode(IODetailDTO obj)
        {
            // The hash comes from flow_id, matching Equals.
            return object.Equals(obj.flow_id, null) ? 0 : obj.flow_id.GetHashCode();
        }
    }
    /// <summary>
    /// 出入库单详细DTO
    /// </summary>
    public class IODetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 销售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }
        /// <summary>
        /// 平均价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }
        /// <summary>
        /// 库存类型
        /// </summary>
        public string stock_type { get; set; }
        /// <summary>
        /// 自身库存
        /// </summary>
        public decimal? my_stock { get; set; }
        /// <summary>
        /// 他方库存
        /// </summary>
        public decimal? other_stock { get; set; }
        /// <summary>
        /// 生产产地
        /// </summary>
        public string product_area { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public decimal? vip_price { get; set; }
    }
}
