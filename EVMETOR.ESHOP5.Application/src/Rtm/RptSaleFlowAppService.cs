/*
 * Supplies the pieces of the sales-detail report that the base group report class asks for: column
 * totals as one SQL select list and as a keyed dictionary, SqlParameter values built from the
 * request conditions, and a default sort. A condition becomes a parameter only when it is present
 * and non-blank. Most values become LIKE prefixes by appending %, a few pass exactly, and
 * item_name becomes a contains match. Date bounds get fixed fallbacks, and the report end date may
 * be extended to the end of its day.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售明细
    /// </summary>
    public partial class RptSaleFlowAppService : BaseGroupReportAppService<RptSaleFlowDTO>
    {
        /// <summary>
        /// The aliases repeat the column names, so each total lines up with the field it sums.
        /// </summary>
        protected override String GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt,sum(discount_amt) as discount_amt";
        }

        /// <summary>
        /// Maps each summed column name to its SQL expression, the same five as GetSumSqlString;
        /// Dictionary.Add throws on a repeated key, so each column can appear only once.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> dic = new Dictionary<string, SumExpression>();
            //更多的表达式中，请注意源数据类型即可
            dic.Add("sale_qty", new SumExpression("SUM(sale_qty)"));
            dic.Add("sale_amt", new SumExpression("SUM(sale_amt)"));
            dic.Add("source_amt", new SumExpression("SUM(source_amt)"));
            dic.Add("in_amt", new SumExpression("SUM(in_amt)"));
            dic.Add("discount_amt", new SumExpression("SUM(discount_amt)"));

            return dic;
        }

        /// <summary>
        /// 构造通用查询参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A parameter is added only when its key exists with a non-blank trimmed value, so its
            // presence follows the condition exactly.
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to no date, an early fixed date is used.
                DateTime queryDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    queryDate = date.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", queryDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // If the value converts to no date, a far-future fixed date is used.
                DateTime queryDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // This compares against today's date at midnight, so any end date falling on
                    // today or later takes time when one is given, even a date-only value.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        queryDate = time.Value;
                    }
                    else if (date.Value.TimeOfDay.Ticks > 0)
                    {
                        queryDate = date.Value;
                    }
                    else
                    {
                        // A midnight value is extended to 23:59:59 of the same day, so the whole
                        // day is included.
                        queryDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", queryDate));
            }
            // The newprod_tiem_b/_e pair gets only the fixed fallbacks; unlike endDate, the end
            // value is not pushed to the end of its day, so a date-only value stops at midnight.
            if (conditions.ContainsKey("newprod_tiem_b") && !string.IsNullOrEmpty(conditions["newprod_tiem_b"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["newprod_tiem_b"].ToObject<DateTime?>();
                DateTime queryDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    queryDate = date.Value;
                }
                parameters.Add(new SqlParameter("@newprod_tiem_b", queryDate));
            }
            if (conditions.ContainsKey("newprod_tiem_e") && !string.IsNullOrEmpty(conditions["newprod_tiem_e"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["newprod_tiem_e"].ToObject<DateTime?>();
                DateTime queryDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    queryDate = date.Value;
                }
                parameters.Add(new SqlParameter("@newprod_tiem_e", queryDate));
            }
   
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // Appending % makes a prefix match: A1 becomes A1%.
                parameters.Add(new SqlParameter("@item_subno", string.Format("{0}%", conditions["item_subno"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sheet_no", string.Format("{0}%", conditions["sheet_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", string.Format("{0}%", conditions["branch_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", string.Format("{0}%", conditions["item_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@rm_counter", string.Format("{0}%", conditions["rm_counter"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // item_name is wrapped on both sides, giving a contains match: ab becomes %ab%.
                parameters.Add(new SqlParameter("@item_name", string.Format("%{0}%", conditions["item_name"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", string.Format("{0}%", conditions["item_clsno"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand_one_level_6bit system setting, read with default 0, decides the match:
                // when it is 1 the brand is passed unchanged, otherwise a % suffix turns it into a
                // prefix.
                var brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_one_level_6bit == "1")
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand", string.Format("{0}%", conditions["item_brand"].ToObject<string>().Trim())));
                }
            }
           
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", string.Format("{0}%", conditions["supcust_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", string.Format("{0}%", conditions["oper_id"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", string.Format("{0}%", conditions["sale_man"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", string.Format("{0}%", conditions["card_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // sell_way and pos_no are passed without wildcards, so the parameter holds the
                // exact trimmed value.
                parameters.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", string.Format("{0}%", conditions["branch_clsno"].ToObject<string>().Trim())));
            }
            // A specType of cx adds no parameter; other non-blank values are passed exactly.
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()) && conditions["specType"].ToObject<string>().Trim() != "cx")
            {
                parameters.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_barcode", string.Format("{0}%", conditions["item_barcode"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@year_no", string.Format("{0}%", conditions["year_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // The format string adds nothing, so season_id is passed as the exact trimmed
                // value.
                parameters.Add(new SqlParameter("@season_id", string.Format("{0}", conditions["season_id"].ToObject<string>().Trim())));
            }
            // Runs after all fixed fields, receiving the same conditions and the list built so
            // far.
            FilterExactQueryFields(conditions, parameters);
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // Orders by sell_way descending, then flow_no ascending.
            return "sell_way desc ,flow_no";
        }
    }
}
