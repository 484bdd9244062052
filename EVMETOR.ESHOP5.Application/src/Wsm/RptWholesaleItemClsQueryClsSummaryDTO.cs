using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// One row of RptWholesaleItemClsQueryClsSummaryAppService. Property names match its SQL
    /// aliases. return_qty and return_amt come back negative, send_ totals are net of returns, and
    /// avg_amt is sales amount minus cost. The reverse_ columns have no property here.
    /// </summary>
    public class RptWholesaleItemClsQueryClsSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 客户编码
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 类别编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 小计数量
        /// </summary>
        public decimal? sml_real_qty { get; set; }
        /// <summary>
        /// 小计金额
        /// </summary>
        public decimal? sml_sub_amt { get; set; }
        /// <summary>
        /// 不含税售价金额
        /// </summary>
        public decimal? sub_tax_amt { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }
        /// <summary>
        /// 成本额
        /// </summary>
        public decimal? cost_amt { get; set; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? avg_amt { get; set; }
    }
}
