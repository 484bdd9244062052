/*
 * Gives the shared report base the two settings that make the brand stock report differ from other
 * reports: the SQL aggregate list for the totals row and the column rows are ordered by. Both are
 * overrides, so the base report service decides when each is called.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存查询品牌服务(RPT_STOCK_SEL_BRAND_25)
    /// </summary>
    public partial class RptStockQueryBrandAppService : BaseReportAppService<RptStockQueryBrandDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// 重写获取汇总字段
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Each SUM is aliased back to its column name, so the totals row maps onto the same
            // RptStockQueryBrandDTO properties as the per-brand rows. The list matches the branch
            // report's summed columns.
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt,
                     SUM(on_the_way_qty) AS on_the_way_qty,SUM(sum_stock_qty) AS sum_stock_qty";
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Rows are per brand, so brand code is the default ordering.
            return "item_brand";
        }
    }
}
