/*
 * Supplies the per-branch report to the shared report base class in three pieces: the SUM select
 * list for totals, the default sort column and the SQL parameter list. GetParams reads the
 * request's condition dictionary and always emits a from date and a to date. It then adds up to
 * six optional prefix filters, each only when its value is non-blank. RptTransferProfitBranchDTO
 * holds one result row per branch.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 按门店看让利服务层
    /// </summary>
    public partial class RptTransferProfitBranchAppService : BaseReportAppService<RptTransferProfitBranchDTO>
    {
        /// <summary>
        /// 获得应拼接的sum的查询字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals only the four numeric columns, each aliased back to its own name so the
            // totals line up with the DTO properties of the same name; branch_no and branch_name
            // get no total.
            return "SUM(sale_qty) AS sale_qty,SUM(source_amt) AS source_amt,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }
        /// <summary>
        /// 获得默认的排序字段，当查询参数未传入排序字段时调用
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// 获得SQLParameter参数集
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            //结账开始时间
            System.DateTime beginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
            // Both bounds start at extreme values, so a missing or blank date condition leaves
            // that side of the window open. @adt_from and @adt_to are added on every call,
            // whatever the request holds.
            System.DateTime endDate = new System.DateTime(9999, 1, 1, 0, 0, 0);
            //开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Parsed only after the key is present and non-blank after Trim; the parsed value
                // is used unchanged and keeps any time of day it carries.
                var begin = conditions["beginDate"].ToObject<System.DateTime?>();
                if (begin != null)
                {
                    beginDate = begin.Value;
                }
            }
            list.Add(new SqlParameter("@adt_from", beginDate));


            //结束时间
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                System.DateTime? end = conditions["endDate"].ToObject<System.DateTime?>();
                if (end != null)
                {
                    // An end date of today or later is replaced by the caller's time, so the
                    // window stops at that moment instead of at the end of the day. When time is
                    // null this falls through to the else branch even for today.
                    if (System.DateTime.Compare(end.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {//当结束日期大于系统日期时，使用当前时间作为查询条件
                        endDate = time.Value;
                    }
                    else
                    {
                        // A past end date is stretched to the last whole second of that day so its
                        // sales are included: an end date D becomes D 23:59:59.
                        endDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            list.Add(new SqlParameter("@adt_to", endDate));

            //分店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Every optional filter is trimmed and gets a trailing %, giving a prefix pattern,
                // so a branch_no of " 01 " becomes "01%". With all six filters present the list
                // holds eight parameters; with none it holds only the two dates.
                list.Add(new SqlParameter("@as_branch_no", (conditions["branch_no"].ToObject<string>().Trim() + "%")));
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_brand", (conditions["item_brand"].ToObject<string>().Trim() + "%")));
            }
            //供应商编号
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_sup_no", (conditions["sup_no"].ToObject<string>().Trim() + "%")));
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The request key item_clsno maps to @as_item_cls, and below it branch_area maps
                // to @as_branch_clsno. Keep these pairings when renaming either side.
                list.Add(new SqlParameter("@as_item_cls", (conditions["item_clsno"].ToObject<string>().Trim() + "%")));
            }
            //门店分组
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_branch_clsno", (conditions["branch_area"].ToObject<string>().Trim() + "%")));
            }
            //商品编号
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_no", (conditions["item_no"].ToObject<string>().Trim() + "%")));
            }

            return list;
        }
    }

    /// <summary>
    /// 按门店看让利数据模型
    /// </summary>
    public class RptTransferProfitBranchDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? source_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
    }
}
