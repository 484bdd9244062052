/*
 * Turns the filter conditions of the ungrouped sales-flow report into SQL parameters, and supplies
 * the totals expression and default sort to BaseReportAppService<RptSaleFlowDTO>. Each condition
 * is read from a dictionary of JSON tokens. It becomes a parameter only when its key is present
 * and its trimmed text is non-empty, so absent filters add nothing to the list. Date bounds fall
 * back to fixed far-past or far-future values when the conversion yields null, and a bare end date
 * is widened to cover its whole day. Text codes become LIKE patterns, mostly prefix matches, and
 * each parameter name is "@" plus the condition key.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleFlowNoGrouptAppService : BaseReportAppService<RptSaleFlowDTO>
    {
        /// <summary>
        /// Builds the aggregate fragment for the totals row. Only quantity and amount columns are
        /// summed, so sale_price, source_price and in_price get no total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt,sum(discount_amt) as discount_amt";
        }

        /// <summary>
        /// The default sort column is oper_date.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }

        /// <summary>
        /// time is the upper bound used when the end date falls on today or later, and any key may
        /// be missing from conditions. Parameters are added in the order the checks run, followed
        /// by whatever FilterExactQueryFields appends.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> retList = new List<SqlParameter>();
            // The emptiness test reads the token as a string first, and only then converts it to
            // DateTime?.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the conversion yields null, the lower bound becomes 1900-01-01 midnight,
                // which leaves the range open at the start.
                DateTime formatBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    formatBeginDate = beginDate.Value;
                }
                retList.Add(new SqlParameter("@beginDate", formatBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // The fallback upper bound is 9999-01-01, used when the end value converts to
                // null.
                DateTime formatEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //endDate为今天，最长时间为现在，否则为endDate的23.59
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        formatEndDate = time.Value;
                    }
                    else
                    {
                        // An end value that already has a time of day is kept as it is. A bare
                        // date at 00:00:00 is moved to 23:59:59 of the same day, so sales stamped
                        // later that day are included.
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            formatEndDate = endDate.Value;
                        }
                        else
                        {
                            formatEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }

                    }
                }
                retList.Add(new SqlParameter("@endDate", formatEndDate));

            }

            if (conditions.ContainsKey("newprod_tiem_b") && !string.IsNullOrEmpty(conditions["newprod_tiem_b"].ToObject<string>().Trim()))
            {
                // The new-product date range uses the same fallbacks as beginDate and endDate, but
                // the end value is used exactly as given, with no whole-day widening. The
                // condition keys and parameter names are the same strings as spelled here.
                DateTime? newprod_tiem_b = conditions["newprod_tiem_b"].ToObject<DateTime?>();
                DateTime formatnewprod_tiem_b = new DateTime(1900, 1, 1, 0, 0, 0);
                if (newprod_tiem_b.HasValue)
                {
                    formatnewprod_tiem_b = newprod_tiem_b.Value;
                }
                retList.Add(new SqlParameter("@newprod_tiem_b", formatnewprod_tiem_b));
            }

            if (conditions.ContainsKey("newprod_tiem_e") && !string.IsNullOrEmpty(conditions["newprod_tiem_e"].ToObject<string>().Trim()))
            {
                DateTime? newprod_tiem_e = conditions["newprod_tiem_e"].ToObject<DateTime?>();
                DateTime formatnewprod_tiem_e = new DateTime(9999, 1, 1, 0, 0, 0);
                if (newprod_tiem_e.HasValue)
                {
                    formatnewprod_tiem_e = newprod_tiem_e.Value;
                }
                retList.Add(new SqlParameter("@newprod_tiem_e", formatnewprod_tiem_e));
            }

            #region 模糊查询字段
            // Code fields get a trailing "%" for use as a prefix pattern. For example "1002"
            // becomes "1002%" and matches any code starting with 1002.
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Only the item name is wrapped in "%" on both sides, so "tea" becomes "%tea%" and
                // matches anywhere in the name.
                retList.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand matching depends on the system value brand_one_level_6bit, which defaults
                // to "0". When it is "1" the brand is passed exactly; otherwise it is passed as a
                // prefix pattern.
                var oneLevelBrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // 精确匹配
                if (oneLevelBrand == "1")
                {
                    retList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    retList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // Sale way, POS number, spec type, counter and season are passed exactly, with no
                // "%" added.
                retList.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // A spec type of "cx" produces no @specType parameter, the same as leaving the field
            // blank.
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()) &&
                conditions["specType"].ToObject<string>().Trim() != "cx")
            {
                retList.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            //条码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            //年度代码
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            #endregion

            // Runs after every fuzzy field and receives the same conditions and the list built so
            // far.
            FilterExactQueryFields(conditions, retList);

            return retList;
        }
    }
}
