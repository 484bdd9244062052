using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Row of the supplier sales ranking report. Every figure is a nullable decimal, so a missing
    /// value stays null rather than zero, and code that sums, sorts or formats these fields must
    /// handle null.
    /// </summary>
    public class RptSupplierSaleRankingTopDTO : BaseReportDTO
    {
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 供应商结算方式
        /// </summary>
        public string sale_wayname { get; set; }
        /// <summary>
        /// 销量
        /// </summary>
        public Nullable<decimal> sale_qty { get; set; }
        /// <summary>
        /// 营业额
        /// </summary>
        public Nullable<decimal> sale_amt { get; set; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public Nullable<decimal> avg_profitamt { get; set; }
        /// <summary>
        /// 平均毛利
        /// </summary>
        public Nullable<decimal> avg_rate { get; set; }
        /// <summary>
        /// 销量占比
        /// </summary>
        public Nullable<decimal> qty_rate { get; set; }
        /// <summary>
        /// 营业额占比
        /// </summary>
        public Nullable<decimal> sale_amt_rate { get; set; }
    }
}
