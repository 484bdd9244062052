/*
 * Supplies the aggregate select list and the default sort for the store-by-class replenishment
 * trace report, served through BaseReportAppService with RptReplenishTraceStoreClassDTO rows.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 补货单跟踪统计—店-类别
    /// </summary>
    public partial class RptReplenishTraceStoreClassAppService : BaseReportAppService<RptReplenishTraceStoreClassDTO>
    {
        #region implement
        protected override string GetSumSqlString()
        {
            // Sums the five quantity, amount and tax columns, each under the name of its DTO
            // property.
            return "SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(order_qty) AS order_qty,SUM(order_amt) AS order_amt,SUM(tax_amt) AS tax_amt";
        }

        protected override string GetDefaultSort()
        {
            // Rows group visually by store when no other sort is given.
            return "branch_no";
        }

        #endregion
    }
}
