using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 表示采退分类别查询应用程序服务类。
    /// </summary>
    public partial class RptPurchaseROItemQueryClassAppService : BasePurchaseReportAppService<RptPurchaseROItemQueryClassDTO>
    {

        /// <summary>
        /// 获取用于汇总查询的 SQL 语句。
        /// </summary>
        /// <returns>返回一个 <see cref="String"/> 值，表示汇总查询的 SQL 语句。</returns>
        protected override string GetSumSqlString()
        {
            // Totals are aliased to the DTO property names so the summary row binds like the
            // detail rows.
            string sql = @"SUM(return_qty) AS return_qty ,SUM(return_amt) AS return_amt,SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt";

            return sql;
        }

        /// <summary>
        /// 获取用于默认排序的字段名。
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The fallback ordering when the caller gives no sort column; category reports sort by
            // class code.
            return "item_clsno";
        }

    }
}
