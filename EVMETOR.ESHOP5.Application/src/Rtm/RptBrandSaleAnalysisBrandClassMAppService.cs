/*
 * Produces a brand report grouped on item_brand whose class columns are cut to four-digit codes,
 * by taking the row query of RptBrandSaleAnalysisBrandClassSAppService and rewriting its
 * class-length fragments. The service hands BaseGroupReportAppService the row SQL, the aggregate
 * column list with matching SUM expressions, the grouping and sort keys, and SQL parameters built
 * from the request's condition dictionary. Each result row fills
 * RptBrandSaleAnalysisBrandClassMDTO.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Result row: brand and class codes with their names, plus nine nullable totals whose property
    /// names match the aliases in GetSumSqlString and the keys in GetSumDictionary.
    /// </summary>
    public class RptBrandSaleAnalysisBrandClassMDTO : BaseReportDTO
    {
        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public Decimal? sale_qty { get; set; }

        public Decimal? sale_amt { get; set; }

        public Decimal? ret_qty { get; set; }

        public Decimal? ret_amt { get; set; }

        public Decimal? giv_qty { get; set; }

        public Decimal? giv_amt { get; set; }

        public Decimal? pre_amt { get; set; }

        public Decimal? sum_qty { get; set; }

        public Decimal? sum_amt { get; set; }
    }

    public class RptBrandSaleAnalysisBrandClassMAppService : BaseGroupReportAppService<RptBrandSaleAnalysisBrandClassMDTO>
    {
        /// <summary>
        /// 行查询：品牌小类报表的查询按 4 位（中类）类别取，如小类取 6 位、大类取 2 位
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // String.Replace is ordinal and case-sensitive, so each edit only takes effect if
            // RowSql's text holds that exact fragment, spacing and case included; otherwise the
            // query silently keeps six-digit classes. Example: for class 010203, left(...,4) gives
            // 0102, and the length filter then admits classes of four or more characters.
            return new RptBrandSaleAnalysisBrandClassSAppService().RowSql(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                .Replace("left(t_bd_item_info.item_clsno,6)", "left(t_bd_item_info.item_clsno,4)").Replace("Len(t_bd_item_cls.item_clsno)>=6", "Len(t_bd_item_cls.item_clsno)>=4");
        }

        protected override string GetSumSqlString()
        {
            // These nine aliases must stay in step with the DTO properties and the
            // GetSumDictionary keys; adding a total means editing all three.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
              {
                  {"sale_qty", new SumExpression("SUM(sale_qty)")},
                  {"sale_amt", new SumExpression("SUM(sale_amt)")},
                  {"ret_qty", new SumExpression("SUM(ret_qty)")},
                  {"ret_amt", new SumExpression("SUM(ret_amt)")},
                  {"giv_qty", new SumExpression("SUM(giv_qty)")},
                  {"giv_amt", new SumExpression("SUM(giv_amt)")},
                  {"pre_amt", new SumExpression("SUM(pre_amt)")},
                  {"sum_qty", new SumExpression("SUM(sum_qty)")},
                  {"sum_amt", new SumExpression("SUM(sum_amt)")},
              };
        }

        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "item_brand" };
        }
        protected override List<string> GetOrderByFields()
        {
            // A fresh empty list, so no ordering fields are named here; item_brand from
            // GetDefaultSort is the only sort key this class gives.
            List<string> orders = new List<string>();
            return orders;
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A parameter is added only when its key exists and its trimmed text is non-blank, so
            // a missing or blank condition gives no parameter at all rather than a null one.
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    bDate = (DateTime)beginDate;
                }
                paramList.Add(new SqlParameter("@beginDate", bDate));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later is capped at time when time is given;
                    // otherwise the end date is stretched to 23:59:59 of its own day so that whole
                    // day counts. Example: an end date three days back becomes that day at
                    // 23:59:59. If the conversion gives null, the far-future fallback stays.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        eDate = (DateTime)time;
                    }
                    else
                    {
                        eDate = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", eDate));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The trailing % is the SQL wildcard, so under LIKE the value acts as a prefix: 01
                // becomes 01% and matches 0101 and 0102. The item_clsno, branch_clsno and year_no
                // conditions below work the same way.
                paramList.Add(new SqlParameter("@branch_no",conditions["branch_no"].ToObject<String>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno",conditions["item_clsno"].ToObject<String>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                // With the brand_one_level_6bit setting at 1 the brand must match exactly; any
                // other value appends % for a prefix match.
                string revolve = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (revolve == "1")//只要一级品牌
                {
                    paramList.Add(new SqlParameter("@item_brand",conditions["item_brand"].ToObject<String>().Trim()));
                }
                else
                {
                    paramList.Add(new SqlParameter("@item_brand",conditions["item_brand"].ToObject<String>().Trim()+"%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno",conditions["branch_clsno"].ToObject<String>().Trim()+"%"));
            }
            if (conditions.ContainsKey("year_no") && !String.IsNullOrEmpty(conditions["year_no"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@year_no",conditions["year_no"].ToObject<String>().Trim()+"%"));
            }
            if (conditions.ContainsKey("season_id") && !String.IsNullOrEmpty(conditions["season_id"].ToObject<String>().Trim()))
            {
                // season_id is matched exactly, with no wildcard.
                paramList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<String>().Trim()));
            }
            return paramList;

        }
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }
    }
}
