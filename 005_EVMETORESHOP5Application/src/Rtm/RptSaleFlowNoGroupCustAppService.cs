using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;
using EVMETOR.ESHOP5.Application.Core.DTO;
using EVMETOR.ESHOP5.Application.Admin.DTO;
using EVMETOR.ESHOP5.Application.Admin.IAppService;


using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售往来明细循环进度表(不分组)(RptSaleFlowNoGroupCustAppService)
    /// </summary>
    public class RptSaleFlowNoGroupCustAppService : BaseReportAppService<RptSaleFlowCustDTO>
    {
        /// <summary>
        /// 子类需要对应的函数覆盖
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Aliases must match the DTO property names so the totals row maps onto
            // RptSaleFlowCustDTO.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt,sum(discount_amt) as discount_amt";
        }

        /// <summary>
        /// 默认排序，用法和oder by语句相同
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Without grouping, rows are listed in transaction time order.
            return "oper_date";  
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

            // A key that is present but blank adds no @beginDate, so the query has no lower date
            // bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                // A value that does not convert falls back to 1900-01-01, which covers all stored
                // dates.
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
                // A value that does not convert falls back to 9999-01-01, which leaves the end of
                // the range open.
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
                        // A bare date becomes the last second of that day, e.g. 2020-05-03 gives
                        // 2020-05-03 23:59:59.
                        tempDate = dt.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paraList.Add(new SqlParameter("@endDate", tempDate));
            }
			//增加新品时间查询
            if (conditions.ContainsKey("newprod_tiem_b") && !string.IsNullOrEmpty(conditions["newprod_tiem_b"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["newprod_tiem_b"].ToObject<DateTime?>();
                // Neither new-product bound is padded to the end of the day.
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
                DateTime tempDate = new DateTime(9999, 1, 1, 0, 0, 0).Date;  // 默认用查询 用以处理实收、订单（未提）、当天交易时,在事务中提前产生日期
                if (dt != null)
                {
                    tempDate = dt.Value;
                }
                paraList.Add(new SqlParameter("@newprod_tiem_e", tempDate));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // A trailing % makes a prefix match; e.g. "A12" matches "A120".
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
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Item name matches anywhere in the name, because it is wrapped in % on both
                // sides.
                paraList.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When the setting is "1" the brand must match exactly; otherwise, including the
                // default "0", it is a prefix match.
                string brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                if (brandOneLevel == "1")  //如果是一级6位，品牌用=。否则用like
                {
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
                // sell_way, pos_no and season_id match exactly, with no wildcard.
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
                // "cx" adds no parameter; any other non-blank value is passed through.
                if (conditions["specType"].ToObject<string>().Trim() != "cx")  // cx:存销查询，1：生成WHERE 条件语句
                {
                    paraList.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
                }
            }
            //新增柜组查询
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // Here rm_counter gets no %, so it matches exactly, while the grouped report uses
                // a prefix match for the same field.
                paraList.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim()));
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
            // Runs last so it sees every parameter built above.
            FilterExactQueryFields(conditions, paraList);
            return paraList;
        }
    }
    
}
