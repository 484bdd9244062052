/*
 * Supplies the aggregate select list and the default sort for a store-by-item replenishment trace
 * report, served through BaseReportAppService with RptReplenishTraceStoreItemDTO rows.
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
    /// 按店别-商品
    /// </summary>
    public partial class RptReplenishTraceStoreItemAppService : BaseReportAppService<RptReplenishTraceStoreItemDTO>
    {
        #region implement
        protected override string GetSumSqlString()
        {
            // Only shipped and received quantities are totalled, under their own names.
            return "SUM(real_qty) AS real_qty,SUM(stock_qty) AS stock_qty";
        }

        protected override string GetDefaultSort()
        {
            // Default order is by store number.
            return "branch_no";
        }

        #endregion        
    }
}
