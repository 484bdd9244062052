/*
 * Supplies the totals and default sort used by the item stock in/out summary report. The base
 * report class takes the aggregate column list and the sort key from these overrides.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品进销存汇总表报表应用服务实现
    /// </summary>
    public partial class RptStockInOutSummaryAppService : BaseReportAppService<RptStockInOutSummaryDTO>
    {

        /// <summary>
        /// A settings service instance is created per report service instance.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// 获取合计Sql
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The totals row sums quantities and amounts for both in and out movements. Each alias
            // must match a column name in the report's data.
            return "SUM(in_qty) AS in_qty,SUM(out_qty) AS out_qty,SUM(out_amt) AS out_amt,SUM(in_amt) AS in_amt";
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are sorted by item_no when no sort is requested.
            string defaultsort = "item_no";
            return defaultsort;
        }
    }
}
