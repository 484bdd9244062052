using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 调价单详细DTO
    /// </summary>
    public class CSDetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? qty { get; set; }
        /// <summary>
        /// 规格数量
        /// </summary>
        public decimal? spec_qty { get; set; }
        /// <summary>
        /// 出库库存类型
        /// </summary>
        public string stock_type { get; set; }
        /// <summary>
        /// 保质天数
        /// </summary>
        public decimal? valid_days { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌类别
        /// </summary>
        public string item_clsno { get; set; }

        public decimal? supplier_price { get; set; }
    }
}
