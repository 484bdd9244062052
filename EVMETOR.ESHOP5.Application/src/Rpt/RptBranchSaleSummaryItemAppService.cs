/*
 * Builds a sales report of quantities, amounts, cost and profit summed per store and item, for the
 * base report class. GetSqlString returns a grouped query over the daily summary table, joined to
 * item and store data, and GetParams supplies its named parameters. GetSumSqlString and
 * GetDefaultSort give the totals row and the ordering. GetSqlString adds a LIKE clause for each
 * non-blank filter, and GetParams adds the matching parameter under the same blank test, so a
 * filter added to one must be added to the other. Branch and brand grant clauses from the base
 * class further limit the rows.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Store sales summed per store and item. It takes the same filters as the brand and category
    /// summaries plus an item code prefix.
    /// </summary>
    public class RptBranchSaleSummaryItemAppService : BaseReportAppService<RptBranchSaleSummaryItemDTO>
    {
        protected override string GetSumSqlString()
        {
            // Totals row expressions. The aliases must equal the DTO property names for the totals
            // to bind.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt";
        }

        protected override string GetDefaultSort()
        {
            // Both columns are aliases in the row query, so the sort still holds after store codes
            // are cut to four characters.
            return "branch_no,item_no";
        }

        /// <summary>
        /// 行查询：日进销存 t_da_jxc_daysum 按门店、商品的销售（同类别、品牌汇总表的口径；not_contain_ws 时只计前台销售），条件与 GetParams 相同
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // When set, the so_qty and so_amt columns are left out of both the sums and the
            // non-zero test.
            bool posOnly = conditions.ContainsKey("not_contain_ws") && conditions["not_contain_ws"].ToObject<bool>();
            string where = string.Empty;
            // Each pair is a condition key and the clause it enables. Every clause's parameter is
            // named after its key, although sup_no filters main_supcust and branch_area filters
            // the store's branch_clsno.
            foreach (var pair in new[] { new[] { "branch_no", " AND A.branch_no like @branch_no" }, new[] { "item_clsno", " AND B.item_clsno like @item_clsno" },
                new[] { "sup_no", " AND B.main_supcust like @sup_no" }, new[] { "item_brand", " AND B.item_brand like @item_brand" },
                new[] { "branch_area", " AND C.branch_clsno like @branch_area" }, new[] { "item_no", " AND A.item_no like @item_no" } })
            {
                // A missing or whitespace-only filter adds nothing. GetParams uses the same test,
                // which keeps every @name in the text matched by a parameter.
                if (conditions.ContainsKey(pair[0]) && !string.IsNullOrWhiteSpace(conditions[pair[0]].ToObject<string>()))
                {
                    where += pair[1];
                }
            }
            where += GrantByBranch("A", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("B", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Store codes are cut to their first four characters, so codes such as 000101 and
            // 000102 roll up into 0001 and take that store's name. Sold quantity is pos_qty minus
            // pos_ret_qty plus pos_send_qty, plus so_qty unless posOnly is set: 10, 2, 1 and 5
            // give 14, or 9 with posOnly. The day text is compared with the datetime parameters,
            // so a row on the end day falls inside the 23:59:59 bound. Rows whose counted figures
            // are all zero are dropped.
            return string.Format(@"SELECT left(A.branch_no,4) as branch_no, C.branch_name, A.item_no, B.item_name, B.item_subname,
                    isnull(sum({0}isnull(A.pos_qty,0) - isnull(A.pos_ret_qty,0) + isnull(A.pos_send_qty,0)),0) as so_qty,
                    isnull(sum({1}isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)),0) as so_amt,
                    isnull(sum(A.avg_cost_amt),0) as avg_cost_amt, isnull(sum(A.avg_profit_amt),0) as avg_profit_amt
                FROM t_da_jxc_daysum A
                    left join t_bd_item_info B on A.item_no = B.item_no
                    left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate) {2} and
                    (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_amt,0) <> 0 or isnull(A.pos_ret_qty,0) <> 0 or isnull(A.pos_send_qty,0) <> 0{3})
                GROUP BY left(A.branch_no,4), C.branch_name, A.item_no, B.item_name, B.item_subname",
                posOnly ? string.Empty : "isnull(A.so_qty,0) + ", posOnly ? string.Empty : "isnull(A.so_amt,0) + ", where,
                posOnly ? string.Empty : " or isnull(A.so_amt,0) <> 0 or isnull(A.so_qty,0) <> 0");
        }

        /// <summary>
        /// Builds parameters only for filters that are present and non-blank after trimming. Every
        /// text filter except a bracketed supplier gets a trailing % for prefix matching.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();

            //时间，2015-09-01格式
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // Defaults cover all dates when no range is given.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                // A value that converts to null leaves the 1900 default in place.
                DateTime? tmpBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpBeginDate.HasValue)
                {
                    beginDate = tmpBeginDate.Value;
                }
            }

            // Always added, because the row query refers to @beginDate whether or not a range was
            // given.
            ret.Add(new SqlParameter("@beginDate", beginDate));

            //时间，2015-09-01格式
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? tmpEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpEndDate.HasValue)
                {

                    // When the end date is today or later and a snapshot time is supplied, that
                    // time is the upper bound. Otherwise the end is that day's 23:59:59, e.g.
                    // 2015-09-30 runs to 2015-09-30 23:59:59.
                    if (DateTime.Compare(tmpEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // The snapshot time is used as given and is not moved to the end of the
                        // day.
                        endDate = time.Value;
                    }
                    else 
                    {
                        endDate = tmpEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            // Added unconditionally, for the same reason as @beginDate.
            ret.Add(new SqlParameter("@endDate", endDate));
            //门店代码，如果传空则为查询所有的门店
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrWhiteSpace(conditions["branch_no"].ToObject<string>()))
            {
                // The value is trimmed before the % is added, so ' 0001 ' becomes '0001%' and
                // matches 0001 and every longer code starting with it.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //品牌，如果传空则为查询所有的品牌
            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrWhiteSpace(conditions["item_brand"].ToObject<string>()))
            {
                ret.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no")
                && !string.IsNullOrWhiteSpace(conditions["sup_no"].ToObject<string>()))
            {
                // Trimmed first, so a leading space does not stop the bracket test below.
                string supNo = conditions["sup_no"].ToObject<string>().Trim();
                // 供应商多选暂时只支持选中一个[供应商]或则选中存在相似的供应商
                if (supNo.IndexOf('[') == 0 && supNo.Contains('[') && supNo.Contains(']'))
                {
                    // The text up to the first ] is kept, so '[S01]Name' becomes 'S01'. With no %
                    // added, it matches that supplier code exactly unless the code holds
                    // wildcards.
                    supNo = supNo.Substring(1, supNo.IndexOf(']') - 1);
                    ret.Add(new SqlParameter("@sup_no", supNo));
                }
                else
                {
                    // Any other supplier text is a prefix match, like the other filters.
                    ret.Add(new SqlParameter("@sup_no", supNo + "%"));
                }
            }

            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrWhiteSpace(conditions["item_clsno"].ToObject<string>()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //分公司
            if (conditions.ContainsKey("branch_area")
                && !string.IsNullOrWhiteSpace(conditions["branch_area"].ToObject<string>()))
            {
                // Matched against C, the store row joined on the four-character code.
                ret.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrWhiteSpace(conditions["item_no"].ToObject<string>()))
            {
                // Item codes are prefix matched: "6901" selects every item whose code starts with
                // 6901.
                ret.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            // Holds the two dates plus only those optional parameters whose clauses GetSqlString
            // added.
            return ret;
        }

        /// <summary>
        /// True only when a supplier row with this exact code and flag exists. Nulls are queried as
        /// empty strings.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository repo = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();
            string sql = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no"
              + " AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> supply = repo.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (supply.Count == 0)
            {
                return false;
            }
            return true;
        }
    }
}
