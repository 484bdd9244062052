/*
 * Builds a phone report of sales and gross profit from the daily stock summary table, with one row
 * per item brand. GetSqlString puts date and brand filters plus store-grant and data-right
 * conditions into {0}. GetParams sends values for exactly the keys that pass the same non-blank
 * test. It also sends @flag and @branch_no on every call, because the fixed SQL always uses them.
 * Unlike the category report, this query returns no profit rate column.
 */
using System;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleAnalysisForBrandAppservice : BasePhoneReportAppService<RptSaleAnalysisForBrandDTO>
    {
        /// <summary>
        /// 进销存日汇总按品牌统计 @flag 口径的销售与毛利（同商品销售分析）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each CASE takes its first branch for the @flag value that GetParams sends, so
            // quantity is pos_qty - pos_ret_qty + pos_send_qty and amount is pos_amt -
            // pos_ret_amt, with NULLs counted as 0. Items missing from t_bd_item_info and items
            // without a brand fall into one group whose item_brand is null. The name subquery then
            // finds no match and returns null.
            string sql = @"SELECT B.item_brand, (select top 1 item_brandname from t_bd_item_brand where item_brand = B.item_brand) AS item_brandname,
        SUM(CASE @flag WHEN '前台零售' THEN isnull(A.pos_qty,0) - isnull(A.pos_ret_qty,0) + isnull(A.pos_send_qty,0) WHEN '后台批发' THEN isnull(A.so_qty,0) ELSE isnull(A.so_qty,0) + isnull(A.pos_qty,0) - isnull(A.pos_ret_qty,0) + isnull(A.pos_send_qty,0) END) AS sale_qty, SUM(CASE @flag WHEN '前台零售' THEN isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0) WHEN '后台批发' THEN isnull(A.so_amt,0) ELSE isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0) END) AS sale_amt, SUM(isnull(A.avg_profit_amt,0)) AS profit_amt
FROM    t_da_jxc_daysum A LEFT JOIN t_bd_item_info B ON A.item_no = B.item_no
WHERE   A.branch_no LIKE @branch_no {0}
GROUP BY B.item_brand";
            StringBuilder sb = new StringBuilder();
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            // Style 120 into varchar(10) keeps only the date. Times set in GetParams, such as
            // 23:59:59 or the cut to now, never reach the comparison.
            if (has("beginDate")) sb.Append(" AND A.oper_date >= CONVERT(varchar(10), @beginDate, 120)");
            if (has("endDate")) sb.Append(" AND A.oper_date <= CONVERT(varchar(10), @endDate, 120)");
            // LIKE with the trailing % from GetParams keeps every brand id that starts with the
            // given text.
            if (has("brand_id")) sb.Append(" AND B.item_brand LIKE @brand_id");
            // Store grants are applied to A.branch_no. The IsBranchHeader check is passed as a
            // lambda and runs only if the helper calls it.
            Wsm.WsmReportSql.AppendGrant(sb, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo), "A.branch_no");
            DataRightType rightType;
            string rights;
            // The grant result, its two out values and the brand_one_level_6bit setting go to
            // AppendDataRight against alias B.
            bool granted = CheckDataGrant(currentOperId, out rightType, out rights);
            Wsm.WsmReportSql.AppendDataRight(sb, UsePriceDataAuthorization(), granted, rightType, rights, _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"), "B");
            return string.Format(sql, sb.ToString());
        }

        protected override string GetDefaultSort()
        {
            // No default sort column is supplied.
            return string.Empty;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Taken once. Since it is set from DateTime.Now, it always has a value.
            DateTime? dtNow = DateTime.Now;

            var paramList = new List<SqlParameter>();

            // This fixed value is sent on every call. It picks the first branch of each CASE in
            // the SQL.
            paramList.Add(new SqlParameter("@flag", "前台零售"));

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Lower bound used when the value converts to null.
                var paramBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    paramBeginDate = beginDate.Value;
                }
                paramList.Add(new SqlParameter("@beginDate", paramBeginDate) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Upper bound used when the value converts to null.
                var paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end value at or after now is cut to now; one with a time of day is kept;
                    // a bare date is moved to 23:59:59.
                    if (System.DateTime.Compare(endDate.Value, System.DateTime.Now) >= 0 && dtNow.HasValue)
                    {
                        paramEndDate = dtNow.Value;
                    }
                    else if (endDate.Value.TimeOfDay.Ticks > 0)
                    {
                        paramEndDate = endDate.Value;
                    }
                    else
                    {
                        paramEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", paramEndDate) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Size 8 limits the sent value, including the appended %, to 8 characters.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                // With no store given, % matches all stores.
                paramList.Add(new SqlParameter("@branch_no", "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }

            // Size 50 caps this value, including its %, at 50 characters.
            if (conditions.ContainsKey("brand_id") && !string.IsNullOrEmpty(conditions["brand_id"].ToObject<string>().Trim()))
            {
                // Prefix match on the brand id.
                paramList.Add(new SqlParameter("@brand_id", conditions["brand_id"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 50 });
            }

            return paramList;
        }
    }
}
