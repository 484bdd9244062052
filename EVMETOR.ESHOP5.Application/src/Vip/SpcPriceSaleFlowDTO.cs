using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 系统设置-特价活动促销方式记录
    /// </summary>
    public class SpcPriceSaleFlowDTO
    {
        /// <summary>
        /// 销售单号 主键
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// VIP卡Id 主键
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 商品编码 主键
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? qty { get; set; }

        /// <summary>
        /// 销售时间
        /// </summary>
        public DateTime? saleDate { get; set; }

        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }
    }
}
