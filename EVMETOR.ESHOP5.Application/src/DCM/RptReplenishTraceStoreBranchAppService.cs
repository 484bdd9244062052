/*
 * Supplies the shared report base with totals for quantity, amount and tax columns, and a default
 * sort on branch_no.
 */
namespace EVMETOR.ESHOP5.Application.DCM
{
    using Core;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using EVMETOR.ESHOP5.Common;

    public partial class RptReplenishTraceStoreBranchAppService :BaseReportAppService<RptReplenishTraceStoreBranchDTO>
    {
        

        /// <summary>
        /// 获取合计列SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Every aggregate keeps its source column name as its alias. Paired quantity and
            // amount columns are summed separately rather than computed from each other.
            return "SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(order_qty) AS order_qty,SUM(order_amt) AS order_amt,SUM(tax_amt) AS tax_amt";
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

    }

}
