using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VIP发起礼包销售单查询DTO
    /// </summary>
    public class RptVipCertBagSaleDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 会员ID
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 礼包编码
        /// </summary>
        public string certbags_id { get; set; }
        /// <summary>
        /// 礼包名称
        /// </summary>
        public string certbags_name { get; set; }
        /// <summary>
        /// 礼包零售价
        /// </summary>
        public decimal? certbags_price { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public int sale_num { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 发起门店
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 发起发起日期
        /// </summary>
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 发起人员
        /// </summary>
        public string oper_name { get; set; }
    }
}
