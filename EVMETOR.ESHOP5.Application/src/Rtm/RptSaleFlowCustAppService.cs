/*
 * Turns the report's JSON query conditions into SQL parameters and supplies the sum fragment and
 * default ordering for the grouped sales-detail report over RptSaleFlowCustDTO rows. GetParams
 * reads each known key from the conditions dictionary and adds a parameter only when the key is
 * present and its trimmed string value is non-empty, so blank filters add nothing. Date bounds are
 * filled with defaults or stretched to whole days. Most text filters get a trailing "%", while a
 * few are passed exactly as typed.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;


using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售明细（按关键字划分）(RptSaleFlowCustAppService)
    /// </summary>
    public partial class RptSaleFlowCustAppService : BaseGroupReportAppService<RptSaleFlowCustDTO>
    {

        /// <summary>
        /// 子类需要对应的函数覆盖
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Each alias matches a DTO property name (sale_qty, sale_amt, source_amt, in_amt,
            // discount_amt), so the summed values fill the same fields that detail rows use.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt,sum(discount_amt) as discount_amt";
        }

        /// <summary>
        /// 默认排序，用法和oder by语句相同
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Descending sell_way comes first, and flow_no breaks ties so that rows of one receipt
            // stay next to each other.
            return "sell_way desc ,flow_no";   //增加flow_no排序，计算时方便截取
        }

        /// <summary>
        /// 查询用参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();

            // Checks the trimmed string form first, so an empty begin date adds no @beginDate
            // parameter at all.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                // Used only when the value is present but converts to null DateTime; this gives an
                // open lower bound.
                DateTime tempDate = new DateTime(1900, 1, 1, 0, 0, 0);  // 默认用查询
                if (dt != null)
                {
                    tempDate = dt.Value;
                }
                paraList.Add(new SqlParameter("@beginDate", tempDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                // Open upper bound, used when the end date converts to null.
                DateTime tempDate = new DateTime(9999, 1, 1, 0, 0, 0).Date;  // 默认用查询 用以处理实收、订单（未提）、当天交易时,在事务中提前产生日期
                if (dt != null)
                {
                    //若截止日期为今天,则使用时间参数
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        tempDate = time.Value;
                    }
                    else if (dt.Value.TimeOfDay.Ticks > 0)  //若有时分秒,则不补齐
                    {
                        tempDate = dt.Value;
                    }
                    else
                    {
                        // A date-only value is stretched to 23:59:59 of the same day, so an end
                        // date given at midnight still covers sales made during that day.
                        tempDate = dt.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paraList.Add(new SqlParameter("@endDate", tempDate));
            }
            //增加新品时间查询
            if (conditions.ContainsKey("newprod_tiem_b") && !string.IsNullOrEmpty(conditions["newprod_tiem_b"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["newprod_tiem_b"].ToObject<DateTime?>();
                // Works like @beginDate: a null conversion gives an open lower bound.
                DateTime tempDate = new DateTime(1900, 1, 1, 0, 0, 0).Date;  // 默认用查询
                if (dt != null)
                {
                    tempDate = dt.Value;
                }
                paraList.Add(new SqlParameter("@newprod_tiem_b", tempDate));
            }

            if (conditions.ContainsKey("newprod_tiem_e") && !string.IsNullOrEmpty(conditions["newprod_tiem_e"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["newprod_tiem_e"].ToObject<DateTime?>();
                // Unlike @endDate, this bound is neither moved to the caller's time nor stretched
                // to end of day, so a date-only value stops at midnight.
                DateTime tempDate = new DateTime(9999, 1, 1, 0, 0, 0).Date;  // 默认用查询 用以处理实收、订单（未提）、当天交易时,在事务中提前产生日期
                if (dt != null)
                {
                    tempDate = dt.Value;
                }
                paraList.Add(new SqlParameter("@newprod_tiem_e", tempDate));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the value into a prefix pattern, so "A1" matches any code
                // that starts with "A1". The same holds for every filter below that appends "%".
                paraList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //柜组查询
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Item names get "%" on both sides, which gives a contains pattern, not a prefix
                // one.
                paraList.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Reads the system setting with "0" as its default, so the exact-match branch is
                // taken only when the setting is exactly "1".
                string brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                if (brandOneLevel == "1")  //如果是一级6位，品牌用=。否则用like
                {
                    // Exact brand value, with no wildcard.
                    paraList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else  //默认<>1的用 like
                {
                    paraList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // Sale way, POS number and season id are passed exactly, with no wildcard.
                paraList.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                // The value "cx" adds no @specType parameter. Any other non-empty value is passed
                // through as typed.
                if (conditions["specType"].ToObject<string>().Trim() != "cx")  // cx:存销查询，1：生成WHERE 条件语句
                {
                    paraList.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
                }
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim())) //添加编码查询
            {
                paraList.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // Called last with the same list, so it receives every parameter added above.
            FilterExactQueryFields(conditions, paraList);
            return paraList;
        }

    }
}
