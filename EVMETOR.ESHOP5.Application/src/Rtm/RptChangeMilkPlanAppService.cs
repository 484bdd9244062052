/*
 * Lists records from t_rm_milk_record of item swaps under a plan, showing new and old item numbers
 * with names looked up per row, their unit prices, and a text-formatted operation time.
 * GetSqlString builds AND-prefixed filters for date range, plan, card, branch, item and sale, then
 * adds the same login-based branch restriction used by the other log reports before placing it all
 * after WHERE 1=1. GetParams binds each value under the same non-blank test, adding % for the
 * prefix-matched fields. Totals sum both unit price columns, and rows sort by operation time.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptChangeMilkPlanDTO : BaseReportDTO
    {
        public string plan_id { get; set; }
        public string card_id { get; set; }
        public string item_no_new { get; set; }
        public string item_name_new { get; set; }
        public string item_no_old { get; set; }
        public string item_name_old { get; set; }
        public decimal? unit_price_new { get; set; }
        public decimal? unit_price_old { get; set; }
        public string sale_id { get; set; }
        public string oper_id { get; set; }
        public string branch_no { get; set; }
        public string oper_date { get; set; }
    }
    /// <summary>
    /// 换奶换餐方案表
    /// </summary>
    public class RptChangeMilkPlanAppService : BaseReportAppService<RptChangeMilkPlanDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // CONVERT style 20 gives zero-padded year-first text, so the string oper_date still
            // sorts in time order under the default sort.
            string sqlPattern = @" 
 SELECT plan_id,card_id,item_no_new, item_no_old,dbo.fn_get_item_name(item_no_new) as item_name_new,dbo.fn_get_item_name(item_no_old)  as item_name_old,
 unit_price_new,unit_price_old,sale_id,oper_id,branch_no,CONVERT(varchar(100), oper_date, 20) as oper_date
  FROM t_rm_milk_record   
{0}";

            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND oper_date>= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("plan_id") && !string.IsNullOrEmpty(conditions["plan_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND plan_id LIKE @plan_id");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Unlike the other filters, branch is an exact match on the first four characters;
                // GetParams binds it without %.
                sb.Append(" AND LEFT(branch_no,4)=@branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // One item number matches a row if either the new or the old item starts with it.
                sb.Append(" AND (item_no_new LIKE @item_no or item_no_old LIKE @item_no)");
            }
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND sale_id LIKE @sale_id ");
            }

            //处理连锁部门权限
            var branchRights = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" bypasses every branch restriction.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")  //门店用户
                {
                    if (!string.IsNullOrEmpty(branchRights))
                    {
                        // A head store sees the stores it heads plus a trade_type 1 store with its
                        // rights value; other stores see only their own branch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchRights + " or (trade_type = '1' and branch_no =" + branchRights + ") )");
                        }
                        else
                        {
                            sb.Append(" AND left(branch_no,4)=" + branchRights);
                        }
                    }
                    else
                    {
                        // Empty branch rights force 1=2, so the result is empty instead of
                        // unrestricted.
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false) //总公司区域登录
                {
                    if (!String.IsNullOrEmpty(branchRights))
                    {
                        // Area login: only the granted branches, with trade_type 1 branches always
                        // left out.
                        sb.Append(" AND left(branch_no,4) IN(" + branchRights + ")");
                        sb.Append(" AND left(branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")  //总公司登录
                {
                    if (!String.IsNullOrEmpty(branchRights))
                    {
                        // Head-office login excludes branches headed by anything other than "0000"
                        // and all trade_type 1 branches.
                        sb.Append(" AND left(branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }

            // When no filter was added, the pattern gets an empty string and no WHERE at all.
            string Parames = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sql = string.Format(sqlPattern, Parames);
            return sql;
        }
        protected override string GetSumSqlString()
        {
            // Footer totals add up both unit price columns across the filtered rows.
            return "SUM(unit_price_new) AS unit_price_new,SUM(unit_price_old) AS unit_price_old";
        }
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? bt = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to null, the lower bound falls back to 1900-01-01.
                DateTime beginDt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bt.HasValue)
                    beginDt = bt.Value;
                list.Add(new SqlParameter("@beginDate", beginDt));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? et = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (et.HasValue)
                {
                    // This compares against today's midnight: an end date of today or later uses
                    // the caller's time when given. Otherwise, 23 hours 59 minutes are added, so a
                    // bare date becomes 23:59:00 of that day.
                    if (DateTime.Compare(et.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endDt = time.Value;
                    else
                        endDt = et.Value.AddHours(23).AddMinutes(59);
                }
                list.Add(new SqlParameter("@endDate", endDt));
            }
            if (conditions.ContainsKey("plan_id") && !string.IsNullOrEmpty(conditions["plan_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@plan_id", conditions["plan_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Bound without a wildcard, to match the exact four-character comparison in
                // GetSqlString.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The same @item_no prefix is used for both the new and the old item comparison.
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim() + "%"));
            }
            return list;
        }
    }
}
