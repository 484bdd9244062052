using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row per store in the VIP consumption analysis report. Counts such as sum_vipnum and
    /// sum_tradnum are decimal, like the amounts. Only the three per-ticket price fields and
    /// branch_vipqty are nullable, so those cells can be empty.
    /// </summary>
    public class RptVipConsumeAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 会员总数
        /// </summary>
        public decimal sum_vipnum { get; set; }
        /// <summary>
        /// 会员动销量
        /// </summary>
        public decimal sale_vipnum { get; set; }
        /// <summary>
        /// 会员动销率
        /// </summary>
        public decimal sale_share { get; set; }
        /// <summary>
        /// 总销售额
        /// </summary>
        public decimal sum_saleamt { get; set; }
        /// <summary>
        /// 会员消费额
        /// </summary>
        public decimal vip_saleamt { get; set; }
        /// <summary>
        /// 会员消费占比
        /// </summary>
        public decimal vip_saleamt_share { get; set; }
        /// <summary>
        /// 总销售量
        /// </summary>
        public decimal sum_salenum { get; set; }
        /// <summary>
        /// 会员消费量
        /// </summary>
        public decimal vip_salenum { get; set; }
        /// <summary>
        /// 会员消费量占比
        /// </summary>
        public decimal vip_salenum_share { get; set; }
        /// <summary>
        /// 总交易笔数
        /// </summary>
        public decimal sum_tradnum { get; set; }
        /// <summary>
        /// 会员交易笔数
        /// </summary>
        public decimal vip_tradnum { get; set; }
        /// <summary>
        /// 会员交易笔数占比
        /// </summary>
        public decimal vip_tradnum_share { get; set; }
        /// <summary>
        /// 总客单价
        /// </summary>
        public decimal? sum_sheetprice { get; set; }
        /// <summary>
        /// 会员客单价
        /// </summary>
        public decimal? vip_sheetprice { get; set; }
        /// <summary>
        /// 客单价拉升率
        /// </summary>
        public decimal? price_stretch_rate { get; set; }

        /// <summary>
        /// Shown by the "branch_vipqty" grid column, which is added only when the system setting of
        /// the same name is "1". The property name must stay equal to that column's field.
        /// </summary>
        public decimal? branch_vipqty { get; set; }
    }
}
