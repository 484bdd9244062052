/*
 * Supplies this report's SQL fragments to BaseReportAppService: a select list of summed stock,
 * sale and profit columns, and a default sort by branch then item.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptBadSaleItemWhAppService : BaseReportAppService<RptBadsaleItemDTO>
    {
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }
        protected override string GetDefaultSort()
        {
            return @"branch_no,item_no";
        }
    }
}
