/*
 * Replaces the base paging query for the supplier top-sales ranking. The report SQL is wrapped in
 * a CTE, and rows are numbered by a ranking order chosen from sorttype or by the caller's sort. An
 * optional filter is applied, the rows are cut to a row-number window, and the list goes to
 * DtbHanddler for post-processing.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptSupplierSaleRankingTopAppService : BaseReportAppService<RptSupplierSaleRankingTopDTO>
    {
        public override List<RptSupplierSaleRankingTopDTO> Query(
            int? beginPosition, int? endPosition, string sort, bool asc,
            Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,string currentAreaNo,DateTime? time)
        {
            string sqlText = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> ll = GetParams(conditions,time);
            string defaultOrder = GetDefaultSort();
            string filter = string.Empty;
            // The filter is inserted as raw SQL text in the WHERE clause, after it passes through
            // SafeFilter.
            if (conditions.ContainsKey("filter"))
                filter = SafeFilter(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlText))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // A sort made of anything other than word characters, whitespace, commas, dots or
            // square brackets is discarded, and the ranking order below is used instead.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\s,\.\[\]]+$"))
                sort = null;
            string fixedSort = defaultOrder;
            // The default sort is always replaced here. sorttype "0" ranks by quantity, "1" by
            // amount, and any other value or a missing key by profit. All three rank in descending
            // order.
            if (conditions.ContainsKey("sorttype") && conditions["sorttype"].ToObject<string>() == "0")
                fixedSort = "sale_qty desc ";
            else if (conditions.ContainsKey("sorttype") && conditions["sorttype"].ToObject<string>() == "1")
                fixedSort = "sale_amt desc ";
            else
                fixedSort = "avg_profitamt desc ";
            // An explicit sort overrides the ranking order. Only in that case is ASC or DESC
            // appended after it.
            if (!string.IsNullOrEmpty(sort))
                fixedSort = sort;
            // The filter sits in ret's WHERE clause, and WHERE is applied before ROW_NUMBER, so
            // the numbers count only the filtered rows. rn starts at 1, so beginPosition 1 and
            // endPosition 10 produce " AND rn >= 1  AND rn <= 10" and return the top ten.
            string sqlTextFixed = string.Format(
@"WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5}",
sqlText, fixedSort,
string.IsNullOrEmpty(sort) ? "" : asc ? "ASC" : "DESC",
string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter),
beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
);
            // Result columns are mapped to DTO properties by name. ToList runs the query.
            var ret1 = Repository.Database.SqlQuery<RptSupplierSaleRankingTopDTO>(sqlTextFixed, ll.ToArray());
            var ret = ret1.ToList();
            DtbHanddler(ret,conditions,currentOperId,currentBranchNo,currentBranchTradeType,isAreaLogin,currentAreaNo);
            return ret;
        }

    }
}
