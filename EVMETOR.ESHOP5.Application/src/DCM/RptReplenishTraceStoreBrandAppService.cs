/*
 * Supplies the aggregate select list for the store-by-brand replenishment trace report, served
 * through BaseReportAppService with RptReplenishTraceStoreBrandDTO rows.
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
    /// 补货单跟踪统计—店-品牌
    /// </summary>
    public partial class RptReplenishTraceStoreBrandAppService : BaseReportAppService<RptReplenishTraceStoreBrandDTO>
    {
        #region implement
        protected override string GetSumSqlString()
        {
            // Sums the five quantity, amount and tax columns, each aliased to the matching
            // property of RptReplenishTraceStoreBrandDTO.
            return "SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(order_qty) AS order_qty,SUM(order_amt) AS order_amt,SUM(tax_amt) AS tax_amt";
        }

        #endregion

    }
}
