/*
 * Gives RptTrySummarizeItemBranchAppService its totals expression and a default sort on branch_no.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptTrySummarizeItemBranchAppService : BaseReportAppService<RptTrySummarizeItemBranchDTO>
    {
        protected override string GetSumSqlString()
        {
            // Like the item report, this sums sale_total as well as the seven shared measures,
            // keeping each column's name as its alias.
            return @"SUM(sale_total) AS sale_total,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        
    }
}
