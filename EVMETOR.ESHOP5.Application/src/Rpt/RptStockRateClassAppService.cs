/*
 * Overrides two hooks of BaseReportAppService for a report whose rows, typed as
 * RptStockRateClassDTO, are keyed by branch and item category: the aggregate expressions of the
 * summary row and the default sort order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptStockRateClassAppService : BaseReportAppService<RptStockRateClassDTO>
    {
        /// <summary>
        /// The summary average sale price is recomputed from the totals rather than summed per row.
        /// Total sale_amt 300 over total sale_qty 20 gives 15. If either total is 0, the CASE
        /// yields 0 instead of dividing by zero.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"(case  when SUM(sale_amt)=0 or SUM(sale_qty)=0 then 0 else SUM(sale_amt)/SUM(sale_qty) end) AS c_sale_avgamt,SUM(in_qty) AS in_qty,SUM(cost_amt) AS cost_amt,
SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt";
        }

        /// <summary>
        /// Orders by branch, then by category within each branch.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no , item_clsno";
        }

    }

    /// <summary>
    /// Only c_sale_avgamt, in_qty, cost_amt, sale_qty and sale_amt have summary expressions;
    /// c_zj_stock, c_velocity, c_avg_amt and c_zj get none.
    /// </summary>
    public class RptStockRateClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店（仓库）编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店（仓库）名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 类别编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 期初库存金额
        /// </summary>
        public decimal? c_zj_stock { get; set; }
        /// <summary>
        /// 进货数量
        /// </summary>
        public decimal? in_qty { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 周转率
        /// </summary>
        public decimal? c_velocity { get; set; }
        /// <summary>
        /// 平均每天进价
        /// </summary>
        public decimal? c_avg_amt { get; set; }
        /// <summary>
        /// 平均每天出售价
        /// </summary>
        public decimal? c_sale_avgamt { get; set; }
        /// <summary>
        /// 平均每天数量
        /// </summary>
        public decimal? c_zj { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
    }
}
