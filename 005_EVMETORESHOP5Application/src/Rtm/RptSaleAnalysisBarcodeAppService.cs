using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Sales analysis per branch, item, colour and size, with subtotal rows grouped by branch.
    /// </summary>
    public class RptSaleAnalysisBarcodeAppService : BaseGroupReportAppService<RptSaleAnalysisBarcodeDTO>
    {
        /// <summary>
        /// Each summed column here must match a key in GetSumDictionary so totals and subtotals
        /// agree.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,SUM(stock_qty) AS stock_qty";
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                {"sale_qty",new SumExpression("SUM(sale_qty)")},
                {"sale_amt",new SumExpression("SUM(sale_amt)")},
                {"ret_qty",new SumExpression("SUM(ret_qty)")},
                {"ret_amt",new SumExpression("SUM(ret_amt)")},
                {"giv_qty",new SumExpression("SUM(giv_qty)")},
                {"giv_amt",new SumExpression("SUM(giv_amt)")},
                {"pre_amt",new SumExpression("SUM(pre_amt)")},
                {"sum_qty",new SumExpression("SUM(sum_qty)")},
                {"sum_amt",new SumExpression("SUM(sum_amt)")},
                {"stock_qty",new SumExpression("SUM(stock_qty)")}
            };
        }

        /// <summary>
        /// Subtotals are produced per branch_no; Query below can drop those rows by their branch_no
        /// marker.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            var fields = new List<string>() { "branch_no" };
            return fields;
        }

        protected override List<string> GetOrderByFields()
        {
            var fields = new List<string>();
            return fields;
        }

        /// <summary>
        /// Builds SQL parameters only for conditions that are present and non-blank after trimming;
        /// the query text is expected to use only the parameters that exist. Text filters ending in
        /// '%' are prefix LIKE matches, and the others are exact.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            var paralist = new List<SqlParameter>();
            // A blank string is skipped before parsing, so only a non-blank value that still gives
            // no date falls back to 1900-01-01.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var x = conditions["beginDate"].ToObject<DateTime?>();
                var replaceDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (x.HasValue)
                {
                    replaceDate = x.Value;
                }
                paralist.Add(new SqlParameter("@beginDate", replaceDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var x = conditions["endDate"].ToObject<DateTime?>();
                // A non-blank end date that gives no date falls back to an open upper bound of
                // 9999-01-01.
                var replaceDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (x.HasValue)
                {
                    // For today or a later end date, the caller's time is used as the cutoff when
                    // one is given, so the range stops at that moment instead of the end of the
                    // day.
                    if (DateTime.Compare(x.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        replaceDate = time.Value;
                    }
                    else
                    {
                        // Stretches a date-only value to the last second of that day, e.g.
                        // 2020-05-03 becomes 2020-05-03 23:59:59.
                        replaceDate = x.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paralist.Add(new SqlParameter("@endDate", replaceDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + '%'));
            }
            // Read once and shared by the class and brand filters. "1" passes their values
            // unchanged, without a '%' suffix.
            string stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_quey_many_sel == "1")
                {
                    paralist.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {

                    paralist.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When set to "1", brand is matched exactly even in single-select mode;
                // multi-select takes precedence over this setting.
                string classValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_quey_many_sel == "1")
                {
                    paralist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    if (classValue == "1")
                    {
                        paralist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    }
                    else
                    {
                        paralist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
                    }

                }

            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The condition key and the parameter name differ: divOrganizationType is sent as
                // @trade_type.
                paralist.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%'));
            }

            // Called again at the end of the method; both calls receive the same conditions and
            // list.
            FilterExactQueryFields(conditions, paralist);
            //商品独有的查询条件
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season, colour and size are matched exactly, while barcode, year and online year
                // are prefix matches.
                paralist.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            FilterExactQueryFields(conditions, paralist);
            return paralist;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,item_no,color_id,size_id";
        }

        //自己重写查询分页方法
        public override List<RptSaleAnalysisBarcodeDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort,
          bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {

            var result = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // A missing or null hasSum counts as "1", so subtotals are kept by default; only an
            // explicit value other than "1" removes them.
            var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            if (!hasSum)
            {
                // Subtotal rows carry the marker "小计" inside branch_no; rows with a null branch_no
                // are always kept.
                result.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
            }
            return result;
        }
    }

}
