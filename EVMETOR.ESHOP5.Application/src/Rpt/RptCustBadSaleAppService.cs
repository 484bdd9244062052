/*
 * Supplies RptCustBadSaleDTO reports with a totals select list and an item_no sort key. Each SUM
 * is aliased to the name of the DTO property of the same column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptCustBadSaleAppService : BaseReportAppService<RptCustBadSaleDTO>
    {
        protected override string GetSumSqlString()
        {
            // Aliases repeat the source column names, and each one matches a decimal? property of
            // RptCustBadSaleDTO. Per-unit fields such as price and sale_price are left out, so
            // they get no total.
            return @"SUM(stock_qty) AS stock_qty, SUM(stock_inamt) AS stock_inamt,
SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt, SUM(profit_amt) AS profit_amt,
SUM(last_saleqty) AS last_saleqty, SUM(last_saleamt) AS last_saleamt, SUM(last_saleprofit) AS last_saleprofit,
SUM(last_pmqty) AS last_pmqty, SUM(last_pmamt) AS last_pmamt, SUM(last_diqyt) AS last_diqyt";

        }
        protected override string GetDefaultSort()
        {
            return @"item_no";
        }
    }
}
