/*
 * Supplies the purchase-return-by-brand report's summary and default ordering. The summary totals
 * returned and sent quantities and amounts under their own column names, and rows sort by the
 * brand code.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{

    /// <summary>
    /// 表示采退分品牌查询应用程序服务类。
    /// </summary>
    public partial class RptPurchaseROItemQueryBrandAppService : BasePurchaseReportAppService<RptPurchaseROItemQueryBrandDTO>
    {

        /// <summary>
        /// 获取用于汇总查询的 SQL 语句。
        /// </summary>
        /// <returns>返回一个 <see cref="String"/> 值，表示汇总查询的 SQL 语句。</returns>
        protected override string GetSumSqlString()
        {
            // The aliases match the RptPurchaseROItemQueryBrandDTO properties, so the summary row
            // binds to the same type as the detail rows.
            string sql = @" SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                      SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt
                    ";

            return sql;
        }

        /// <summary>
        /// 获取用于默认排序的字段名。
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }

    }


}
