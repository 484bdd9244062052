/*
 * Configures the item sales summary without branch detail on RptTrySaleQueryBaseAppService.
 * Grouping only by e.item_no folds all rows of an item into one line, across branches and prices,
 * and the SUM list gives that line's totals. GetParams binds the same filters as the per-branch
 * variant. Each is added only when its condition is non-blank after trimming, and text values
 * become prefix patterns.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 按月商品销售表（不含门店信息） <seealso cref="RptTrySaleQueryItemSummaryNotIncludeBranchDTO"/>
    /// </summary>
    public class RptTrySaleQueryItemSummaryNotIncludeBranchAppService : RptTrySaleQueryBaseAppService<RptTrySaleQueryItemSummaryNotIncludeBranchDTO>
    {
        /// <summary>分组列</summary>
        protected override string SaleSelect
        {
            // Only the item code is selected per group, so each item's totals are summed over all
            // branches and prices. The trailing comma lets further select columns follow.
            get { return @"e.item_no ,"; }
        }

        protected override string SaleGroupBy
        {
            // Must match the plain columns in SaleSelect; adding one there without adding it here
            // makes SQL Server reject the query.
            get { return "e.item_no"; }
        }

        protected override string GetSumSqlString()
        {
            // Same aggregate list as the per-branch report; the aliases are the names the result
            // columns carry.
            return $@"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,SUM(dct_amt) AS dct_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }
        protected override string GetDefaultSort()
        {
            // Explicit ascending sort on the only grouping column.
            return "item_no asc";
        }


        /// <summary>
        /// 获取sql字符串和条数的params
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added only for a present, non-blank condition, so every clause
            // that uses one must be added under the same test.
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();// 业务日期>=beginDate
                // Fallback lower bound for non-blank text that converts to a null date.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    beginTime = date.Value;
                }
                sqlParameters.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();// 业务日期<=endDate
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                // From today's date onward, with a time supplied, the upper bound is that time.
                // Otherwise it is the parsed date plus 23:59:59, so a past date at 00:00:00 ends
                // at 23:59:59 of that day.
                if (date.HasValue)
                {
                    // 如果搜索的结束时间等于当前时间，则实用当前时间，为了防止出现 结束时间小于实际时间导致的无数据 的情况。
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        var date1 = date.Value.AddHours(23)
                                                .AddMinutes(59)
                                                .AddSeconds(59);
                        endTime = date1;
                    }
                }
                sqlParameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // @branch_no and @branch_clsno are bound here even though branch is not a grouping
                // column.
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%")); // 门店代码
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%")); // 商品代码
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%")); // 商品条码
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%")); // 货类
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The trailing % makes a prefix match under LIKE, for example 01 matches 0101; the
                // same holds for the other text filters.
                sqlParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));// 品牌
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%")); // 供应商
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%")); // 门店分类
            }
            return sqlParameters;
        }
    }
}
