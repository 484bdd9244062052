/*
 * Supplies the SQL sum fragment and default ordering that the base report service uses for the
 * barcode sale analysis report.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleAnalysisBarcodeNoBranchAppService : BaseReportAppService<RptSaleAnalysisBarcodeNoBranchDTO>
    {
        /// <summary>
        /// Each quantity and amount column is summed under its own name so the total row lines up
        /// with the detail columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,SUM(stock_qty) AS stock_qty";
        }

        /// <summary>
        /// Rows are sorted by item, then color, then size.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no,color_id,size_id";
        }

    }

}
