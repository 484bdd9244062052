using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Row shape for the commission report. Property names must match the SQL column aliases.
    /// </summary>
    public class RptSaleManPercentageProfitDeductDTO : BaseReportDTO
    {
        /// <summary>
        /// 门市
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门市名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 经手人
        /// </summary>
        public string sale_id { get; set; }

        /// <summary>
        /// 经手人名称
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
        /// 单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 规格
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
        /// 销售毛利
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// 销售毛利提成金额
        /// </summary>
        public decimal? profit_deduct_amt { get; set; }

        /// <summary>
        /// 毛利提成比例
        /// </summary>
        public decimal? profit_deduct_rate { get; set; }

        /// <summary>
        /// 门市销售数量占比
        /// </summary>
        public decimal? branch_qty_rate { get; set; }

        /// <summary>
        /// 门市销售金额占比
        /// </summary>
        public decimal? branch_amt_rate { get; set; }

        /// <summary>
        /// 门市销售提成占比
        /// </summary>
        public decimal? branch_deduct_rate { get; set; }

        /// <summary>
        /// 销售毛利损益
        /// </summary>
        public decimal? break_amt { get; set; }

        /// <summary>
        /// 销售提成方案号
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 说明
        /// </summary>
        public string plan_memo { get; set; }
    }
}
