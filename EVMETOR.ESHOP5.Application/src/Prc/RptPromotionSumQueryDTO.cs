using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// One row of the promotion summary. Property names match the column aliases of the report
    /// query. Sums and looked-up names can be null, for example when a left join finds no class,
    /// brand or plan.
    /// </summary>
    public partial class RptPromotionSumQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 机构号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 机构名
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 品号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 款号
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 方案编号
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? sale_qnty { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        public decimal? source_price { get; set; }

        /// <summary>
        /// 促销价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 让利金额
        /// </summary>
        public decimal? pre_amt { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }

        /// <summary>
        /// 特价类型
        /// </summary>
        public string spec_name { get; set; }

        /// <summary>
        /// 范围名称
        /// </summary>
        public string range_name { get; set; }

        /// <summary>
        /// 规则名称
        /// </summary>
        public string rule_describe { get; set; }

        /// <summary>
        /// Null when the item has no matching class row.
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// pro_code1 to pro_code6 hold the code names looked up by type S1 to S6, not the raw
        /// codes. Each is null when no code matches.
        /// </summary>
        public string pro_code1 { get; set; }

    }
}
