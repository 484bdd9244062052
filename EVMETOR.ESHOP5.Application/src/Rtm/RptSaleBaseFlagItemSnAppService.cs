/*
 * Builds the query for a listing of product serial-number records from t_im_item_sn, joined to
 * t_bd_item_info. SQL functions fill in the item, branch, receiver and operator names, and the six
 * property codes are resolved to names through t_bd_base_code. GetSqlString adds optional date,
 * branch, item and serial filters and the operator's branch permissions to a WHERE clause that
 * replaces {0}. GetParams produces the parameters those filters reference under the same key
 * tests, so the two must stay in step. No grouping is applied, so each stored serial record
 * becomes one row, ordered by operation date by default.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Lists every serial record on its own row, ungrouped; the selected aliases line up with
    /// RptSaleBaseFlagItemSnDTO's property names.
    /// </summary>
    public class RptSaleBaseFlagItemSnAppService : BaseReportAppService<RptSaleBaseFlagItemSnDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
             string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // branch_no is cut to its first four characters, while branch_name is looked up from
            // the full value. reciever is replaced by an empty string when null, both in its own
            // column and before the name lookups. oper_type A, B and C share one label, and any
            // other code yields an empty string.
            string sql = @"select t_im_item_sn.item_sn,t_im_item_sn.item_no,dbo.fn_get_item_name(t_im_item_sn.item_no) as item_name,
            case when oper_type='A' or oper_type='B' or oper_type='C' then '销售' else '' end as oper_type,
            sheet_no,left(branch_no,4) as branch_no,dbo.fn_get_branch_name(branch_no) as branch_name,
            d_branch_no,isnull(reciever,'') as reciever,dbo.fn_getName_Tel_Show('0',dbo.fn_get_vip_name(isnull(reciever,''))) as recieverName,
             (select code_name from dbo.t_bd_base_code where type_no = 'S1'  and code_id=t_bd_item_info.pro_code1) as pro_code1,
             (select code_name from dbo.t_bd_base_code where type_no = 'S2'  and code_id=t_bd_item_info.pro_code2) as pro_code2,
             (select code_name from dbo.t_bd_base_code where type_no = 'S3'  and code_id=t_bd_item_info.pro_code3) as pro_code3,
             (select code_name from dbo.t_bd_base_code where type_no = 'S4'  and code_id=t_bd_item_info.pro_code4) as pro_code4,
             (select code_name from dbo.t_bd_base_code where type_no = 'S5'  and code_id=t_bd_item_info.pro_code5) as pro_code5,
             (select code_name from dbo.t_bd_base_code where type_no = 'S6'  and code_id=t_bd_item_info.pro_code6) as pro_code6,
             oper_id,dbo.fn_get_oper_name(oper_id) as oper_name,oper_date,t_im_item_sn.memo 
            from t_im_item_sn,t_bd_item_info 
            {0} ";
            var whereSql = new StringBuilder();

            // Appended first and unconditionally, so whereSql is never empty and the WHERE 1=1
            // form is always used.
            whereSql.Append(" AND t_bd_item_info.item_no = t_im_item_sn.item_no");
            // Filters appear only for keys that exist with non-blank trimmed values. GetParams
            // must add an @-parameter for each one, or SQL Server rejects the undeclared variable.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A prefix LIKE, because GetParams appends % to the branch value.
                whereSql.Append(" AND t_im_item_sn.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_im_item_sn.item_no like @item_no");
            }
            if (conditions.ContainsKey("item_sn") && !string.IsNullOrEmpty(conditions["item_sn"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_im_item_sn.item_sn like @item_sn");
            }



            #region 获取机构权限
            // The grantBranch text is pasted into the SQL below, and how it is used depends on the
            // login branch and the area flag.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 bypasses all branch filtering.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A head branch gets rows from branches headed by the permitted branch,
                        // plus the permitted branch itself if its trade_type is 1; other branches
                        // get only rows whose first four characters equal grantBranch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereSql.Append(" AND left(branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            whereSql.Append(" AND left(branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // An empty permission yields 1=2, an always-false test, so no rows come
                        // back.
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //全国账号登录，区域账号查看（排除分销）
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch serves as an IN list, and branches with trade_type 1 are
                        // then excluded.
                        whereSql.Append(" AND left(branch_no,4) IN(" + grantBranch + ")");
                        whereSql.Append(" AND left(branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //全国账号查看，直属机构查看（排除全国账号门店、分销门店）
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Only branch 0000 with isAreaLogin false reaches here, and grantBranch
                        // just needs to be non-empty. Rows are dropped when their branch prefix
                        // has a header other than 0000 or a trade_type of 1.
                        whereSql.Append(" AND left(branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
            }
            #endregion
            string whereCondition = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";

            string result = string.Format(sql, whereCondition);
            return result;
        }

        /// <summary>
        /// The default sort column is oper_date, so records come out in operation-time order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }

        /// <summary>
        /// Uses the same key tests as GetSqlString; when time is not null, it becomes the end bound
        /// for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var param = conditions["beginDate"].ToObject<DateTime?>();
                // A begin-date token that converts to null falls back to a fixed early date, so
                // the >= test excludes nothing.
                DateTime beginDt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (param != null)
                {
                    beginDt = (DateTime)param;
                }
                result.Add(new SqlParameter("@beginDate", beginDt));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var param = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (param != null)
                {
                    // An end date before today at midnight becomes 23:59:59 of that day, so the
                    // full day is inside <= @endDate. Today or later with time given uses time
                    // itself, and a null time also takes the 23:59:59 path.
                    if (DateTime.Compare((DateTime)param, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //日期大于等于当天
                        endDt = (DateTime)time;
                    }
                    else
                    {
                        var temp = ((DateTime)param);
                        endDt = temp.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", endDt));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed input plus % makes a prefix match: 0101 becomes 0101%.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_sn") && !string.IsNullOrEmpty(conditions["item_sn"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_sn", conditions["item_sn"].ToObject<string>().Trim() + "%"));
            }

            return result;
        }

        protected override string GetSumSqlString()
        {
            return "";
        }
    }

    /// <summary>
    /// oper_date goes through EvmetorDateTimeConverter when serialized; the property names must
    /// match the SQL aliases.
    /// </summary>
    public class RptSaleBaseFlagItemSnDTO : BaseReportDTO
    {
        public string item_sn { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string sheet_no { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string oper_type { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
      
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        /// <summary>
        /// reciever holds the raw receiver value, or an empty string when it was null, while
        /// recieverName holds the display text from fn_getName_Tel_Show.
        /// </summary>
        public string reciever { get; set; }
        public string recieverName { get; set; }

        /// <summary>
        /// pro_code1 to pro_code6 receive the code names looked up by the query, not the codes
        /// stored on the item.
        /// </summary>
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
    }
}
