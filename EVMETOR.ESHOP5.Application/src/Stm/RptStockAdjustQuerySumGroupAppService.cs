/*
 * Produces the stock adjustment summary grouped by reason for BaseGroupReportAppService. The SQL
 * text comes from RptStockAdjustQuerySumAppService.BuildSql. This class supplies the totals, the
 * single group field, the sort and the parameters, and GetSqlString and GetParams share state
 * through _loginBranchNo.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockAdjustQuerySumGroupAppService : BaseGroupReportAppService<RptStockAdjustQuerySumDTO>
    {
        /// <summary>登录门店：GetSqlString 记下，GetParams 以 @login_branch_no 传给 SQL</summary>
        private string _loginBranchNo;

        /// <summary>
        /// 同按商品汇总的调整单查询，每个商品再按原因分行，基类按原因分组。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            _loginBranchNo = currentBranchNo;
            // A new RptStockAdjustQuerySumAppService builds the text with its first argument true,
            // and currentBranchTradeType is not passed on. Every column named in GetSumSqlString,
            // GetSumDictionary and GetGroupByFields must appear in that output.
            return new RptStockAdjustQuerySumAppService().BuildSql(true, conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
        }

        protected override string GetSumSqlString()
        {
            // The C-prefixed and R-prefixed quantity and amount pairs are totalled alongside the
            // overall real_qty and sub_amt.
            string sql = @"SUM(Creal_qty) AS Creal_qty,SUM(Csub_amt) AS Csub_amt,SUM(Rreal_qty) AS Rreal_qty,SUM(Rsub_amt) AS Rsub_amt,SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
            return sql;
        }

        /// <summary>
        /// Each key is an output column, and each expression repeats the matching SUM in
        /// GetSumSqlString, so adding or renaming a total means changing both methods.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                {"Creal_qty",new SumExpression("SUM(Creal_qty)")},
                { "Csub_amt",new SumExpression("SUM(Csub_amt)")},
                { "Rreal_qty",new SumExpression("SUM(Rreal_qty)")},
                { "Rsub_amt",new SumExpression("SUM(Rsub_amt)")},
                { "real_qty",new SumExpression("SUM(real_qty)")},
                { "sub_amt",new SumExpression("SUM(sub_amt)")}
            };
        }

        /// <summary>
        /// reason is the only group field and is also the default sort.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>()
            {
                "reason"
            };
        }
        protected override List<string> GetOrderByFields()
        {
            var ls = new List<string>();
            return ls;
        }
        protected override string GetDefaultSort()
        {
            return "reason";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            var beginDate = new DateTime(1900, 1, 1);
            var endDate = new DateTime(9999, 1, 1);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? value = conditions["beginDate"].ToObject<DateTime?>();
                if (value != null)
                {
                    beginDate = value.Value;
                }
            }
            result.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? value = conditions["endDate"].ToObject<DateTime?>();
                if (null != value)
                {
                    // An end day of today or later, with a time given, ends at that time;
                    // otherwise the chosen day runs to 23:59:59.
                    if (DateTime.Compare(value.Value, DateTime.Now.Date) >= 0 && null != time)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = value.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            result.Add(new SqlParameter("@endDate", endDate));

            // branch_no, item_no, order_man and item_clsno all become prefix patterns with a
            // trailing %.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Always added, even with no login branch: a null field, as when GetSqlString has not
            // run on this instance, is sent as an empty string.
            result.Add(new SqlParameter("@login_branch_no", _loginBranchNo ?? string.Empty));
            return result;
        }

    }
}
