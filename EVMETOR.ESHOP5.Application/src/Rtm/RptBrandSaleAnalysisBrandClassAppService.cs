/*
 * Supplies the totals, grouping, ordering and parameter pieces of a brand sales report grouped by
 * item_brand to its BaseGroupReportAppService base. GetSumSqlString and GetSumDictionary describe
 * the same eleven totals, one as a select list and one keyed by column name. In both, per is
 * derived from the summed sale_amt and amt instead of being added up. GetParams turns each filled
 * condition into a SqlParameter and reads a system setting to decide how the brand code is
 * matched.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptBrandSaleAnalysisBrandClassAppService : BaseGroupReportAppService<RptBrandSaleAnalysisBrandClassDTO>
    {
        #region 自定义计算合计的SQL片段

        protected override string GetSumSqlString()
        {
            // per is sale_amt's share of amt over the summed rows, set to 0 when amt totals 0 so
            // no division by zero occurs; sale_amt 300 over amt 1200 gives 0.25.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,sum(amt) as amt,
                    (CASE SUM(amt) WHEN 0 THEN 0 ELSE SUM(sale_amt)/SUM(amt) END) AS per,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        /// <summary>
        /// Keys are the DTO property names and the aliases in GetSumSqlString, so a total added in
        /// one place needs the matching entry in the others.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // per must come from the summed columns: rows of 100/200 and 100/800 have ratios 0.5
            // and 0.125, which add to 0.625, while 200/1000 gives the true 0.2.
            return new Dictionary<string, SumExpression>
            {
                { "sale_qty",new SumExpression("SUM(sale_qty)")},
                {"sale_amt",new SumExpression("SUM(sale_amt)")},
                { "ret_qty",new SumExpression("SUM(ret_qty)")},
                {"ret_amt",new SumExpression("SUM(ret_amt)")},
                { "giv_qty",new SumExpression("SUM(giv_qty)")},
                {"giv_amt",new SumExpression("SUM(giv_amt)")},
                { "pre_amt",new SumExpression("SUM(pre_amt)")},
                { "sum_qty",new SumExpression("SUM(sum_qty)")},
                {"sum_amt",new SumExpression("SUM(sum_amt)")},
                {"amt",new SumExpression("SUM(amt)")},
                {"per",new SumExpression(SumType.SumFromVirtualField,"iif(SUM(amt)=0,0,SUM(sale_amt)/SUM(amt))")}
            };
        }
        #endregion


        /// <summary>
        /// Rows are grouped by brand code only.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>{"item_brand"};
        }

        /// <summary>
        /// Returns an empty list of ordering fields.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> strList = new List<string>();
            return strList;
        }

        protected override System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, JToken> conditions, Nullable<DateTime> time)
        {
            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paras = new List<System.Data.SqlClient.SqlParameter>();
            // Each condition is trimmed before the emptiness test, so a whitespace-only value adds
            // no parameter; most values also get a trailing % for prefix matching.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                Nullable<DateTime> beginDateTemp = conditions["beginDate"].ToObject<Nullable<DateTime>>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDateTemp.HasValue)
                    beginDate = beginDateTemp.Value;

                paras.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                Nullable<DateTime> endDateTemp = conditions["endDate"].ToObject<Nullable<DateTime>>();
                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDateTemp.HasValue)
                {
                    // An end day before today runs to 23:59:59 of that day; today or later uses
                    // time when it is supplied, otherwise the same 23:59:59 rule.
                    if (DateTime.Compare(endDateTemp.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        endDateTime = endDateTemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Read on each call that has a brand filter, with "0" as the second argument; a
                // value of "1" passes the trimmed code as is, any other appends %, so "A1" becomes
                // "A1%".
                string type = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (type == "1")
                {
                    paras.Add(new System.Data.SqlClient.SqlParameter("@item_brand",conditions["item_brand"].ToObject<string>().Trim()));
                    
                }
                else
                {
                    paras.Add(new System.Data.SqlClient.SqlParameter("@item_brand",conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
               
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@branch_clsno",conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id is trimmed but gets no %, unlike the other code filters.
                paras.Add(new System.Data.SqlClient.SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return paras;
        }



        protected override string GetDefaultSort()
        {
            // Sorting falls back to the same column the rows are grouped by.
            return "item_brand";
        }
    }
}
