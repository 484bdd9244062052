/*
 * Gives the shared report base a totals expression over two quantity columns and sorts by item_no
 * by default.
 */
namespace EVMETOR.ESHOP5.Application.DCM
{
    using Core;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using EVMETOR.ESHOP5.Common;


    public partial class RptReplenishTraceStoreBarcodeAppService : BaseReportAppService<RptReplenishTraceStoreBarcodeDTO>
    {

        protected override string GetSumSqlString()
        {
            // The aliases repeat the source column names, so the totals line up with the detail
            // columns.
            return " SUM(real_qty) AS real_qty,SUM(stock_qty) AS stock_qty";
        }

        protected override string GetDefaultSort()
        {
            //默认排序条件
            return "item_no";
        }

    }

}
