/*
 * Supplies the totals expression for the goods sales profit report.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Dynamic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptGoodSalesProfitAppService : BaseReportAppService<RptGoodSalesProfitDTO>
    {
        /// <summary>
        /// Same totals as the sales amount report: avg_rate is summed profit over summed sales, or
        /// 0 when sales total 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(stock_qty) AS stock_qty,SUM(sale_amt) AS sale_amt,SUM(avg_costamt) AS avg_costamt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) AS avg_rate";
        }

    }




}
