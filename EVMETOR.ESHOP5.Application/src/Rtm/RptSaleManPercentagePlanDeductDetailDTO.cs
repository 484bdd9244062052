using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 营业员商品提成明细统计
    /// </summary>
    public class RptSaleManPercentagePlanDeductDetailDTO : BaseReportDTO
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
        /// 营业员ID
        /// </summary>
        public string sale_id { get; set; }

        /// <summary>
        /// 营业员姓名
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 商品计量单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 规格型号
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal? deduct_amt { get; set; }

        /// <summary>
        /// 提成占比
        /// </summary>
        public decimal? deduct_rate { get; set; }

        /// <summary>
        /// 数量占比
        /// </summary>
        public decimal? branch_qty_rate { get; set; }

        /// <summary>
        /// 金额占比
        /// </summary>
        public decimal? branch_amt_rate { get; set; }

        /// <summary>
        /// 提成贡献占比
        /// </summary>
        public decimal? branch_deduct_rate { get; set; }

        /// <summary>
        /// 破零分摊
        /// </summary>
        public decimal? break_amt { get; set; }

        /// <summary>
        /// 提成方案编码
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 提成方案备注
        /// </summary>
        public string plan_memo { get; set; }
    }
}
