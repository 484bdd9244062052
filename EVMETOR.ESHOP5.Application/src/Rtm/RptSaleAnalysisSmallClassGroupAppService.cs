/*
 * Sets up a grouped sales-analysis report on top of BaseGroupReportAppService. Rows are grouped by
 * branch class and then by branch, and thirteen measure columns are summed for each group.
 * GetParams turns the filter conditions into SQL parameters. Query runs the base query first and
 * then, unless hasSum says otherwise, drops every row labelled 小计 from the result.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleAnalysisSmallClassGroupAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// Each alias here is also a key in GetSumDictionary. Both lists hold the same thirteen
        /// columns in a different order, so a column added to one must also be added to the other.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,
                        sum(not_tax_amt) as not_tax_amt,sum(tax_amt) as tax_amt,sum(chg_amt) as chg_amt,sum(real_amt) as real_amt";
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Maps each output column to the aggregate that produces it, one entry for each column
            // summed in GetSumSqlString.
            return new Dictionary<string, SumExpression>
            {
            { "sale_qty", new SumExpression("SUM(sale_qty)") },
            { "sale_amt", new SumExpression("SUM(sale_amt)") },
            { "ret_qty", new SumExpression("SUM(ret_qty)") },
            { "ret_amt", new SumExpression("SUM(ret_amt)") },
            { "giv_qty", new SumExpression("SUM(giv_qty)") },
            { "giv_amt", new SumExpression("SUM(giv_amt)") },
            { "pre_amt", new SumExpression("SUM(pre_amt)") },
            { "sum_qty", new SumExpression("SUM(sum_qty)") },
            { "sum_amt", new SumExpression("SUM(sum_amt)") },
            { "real_amt", new SumExpression("SUM(real_amt)") },
            { "not_tax_amt", new SumExpression("SUM(not_tax_amt)") },
            { "tax_amt", new SumExpression("SUM(tax_amt)") },
            { "chg_amt", new SumExpression("SUM(chg_amt)") }


            };
        }

        protected override List<string> GetGroupByFields()
        {
            // Uses the same two columns in the same order as GetDefaultSort.
            return new List<string> {
            "branch_clsno","branch_no"
            };
        }

        protected override List<string> GetOrderByFields()
        {
            // No extra ordering fields are given; the list is empty rather than null.
            var result = new List<string>
            {
            };

            return result;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A parameter is added only when its key exists and its trimmed text is non-blank, so
            // the list holds only the filters that were actually supplied.
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that converts to null falls back to the 1900 floor below.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var sqlBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDate.HasValue)
                {
                    sqlBeginDate = beginDate.Value;
                }

                result.Add(new SqlParameter("@beginDate", sqlBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // An end date of today or later is cut to the caller's time when one is given. An
                // earlier day is stretched to its last second: a date at midnight becomes 23:59:59
                // of that day, so the whole day is included. A non-blank value that converts to
                // null keeps the far-future default.
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var sqlEndDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDate.HasValue)
                {
                    // 如果该字段是当前时间以及之后的时间，则以传入的当前时间为准。
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        sqlEndDate = time.Value;
                    }
                    else
                    {
                        sqlEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                result.Add(new SqlParameter("@endDate", sqlEndDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix pattern: "01" becomes "01%" and matches every
                // branch number starting with 01.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The organization type is sent under the name @trade_type and without a wildcard,
                // so it matches exactly.
                result.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }

            return result;
        }

        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }

        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            List<RptSaleAnalysisClassDTO> ret = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            // When the hasSum key is absent, the rows labelled 小计 are kept. When it is present,
            // they are kept only if its value reads "1".
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true; ;//merge单元格时传进来
            if (!hasSum)
            {
                // Any row whose branch_no or branch_clsno contains 小计 is removed, at either
                // grouping level.
                ret.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                ret.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }

            return ret;
        }
    }
}
