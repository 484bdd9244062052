/*
 * Sets two SQL fragments for a wholesale report summarised by item class: the columns that are
 * totalled and the default row order. Both are returned as plain text from overrides of
 * BaseReportAppService.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptWholesaleItemClsQueryClsSummaryAppService : BaseReportAppService<RptWholesaleItemClsQueryClsSummaryDTO>
    {
        /// <summary>
        /// Each SUM is aliased to its source column name, so the totals come back under the same
        /// column names as the values they add up.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sml_real_qty) AS sml_real_qty,SUM(sml_sub_amt) AS sml_sub_amt,
                     SUM(sub_tax_amt) AS sub_tax_amt,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty,
                     SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt";
        }
        protected override string GetDefaultSort()
        {
            // Rows are ordered ascending by item class code.
            return "item_clsno asc";
        }

    }
}
