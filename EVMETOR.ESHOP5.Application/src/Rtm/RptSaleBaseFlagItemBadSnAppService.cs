/*
 * Builds the query for a report of product serial numbers that occur more than once in
 * t_im_item_sn, joined to t_bd_item_info for item names and six property codes. GetSqlString
 * assembles a WHERE clause from optional date, branch, item and serial filters plus the operator's
 * branch permissions. It then appends GROUP BY serial, item, operation type and property codes,
 * with HAVING count above one. GetParams supplies the @-parameters those filters reference, so
 * both methods must test the same condition keys in the same way. The DTO below has one property
 * per column alias the query selects.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Supplies the SQL text, parameters and default sort for the duplicate-serial report through
    /// BaseReportAppService overrides.
    /// </summary>
    public class RptSaleBaseFlagItemBadSnAppService : BaseReportAppService<RptSaleBaseFlagItemBadSnDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
             string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // oper_type A, B and C all map to the same label, and any other code becomes an empty
            // string. exceptionID is a text label built around count(item_sn), so a serial
            // recorded three times yields a label containing 3. The six property codes are
            // resolved to names in t_bd_base_code by type S1 to S6, and {0} receives the whole
            // WHERE, GROUP BY and HAVING tail.
            string sql = @"
                 select t_im_item_sn.item_sn,t_im_item_sn.item_no,dbo.fn_get_item_name(t_im_item_sn.item_no) as item_name,
                 case when oper_type='A' or oper_type='B' or oper_type='C' then '销售' else '' end as oper_type,
                 ('重复销售'+cast(count(item_sn) as varchar)+'个') as exceptionID,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S1'  and code_id=t_bd_item_info.pro_code1) as pro_code1,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S2'  and code_id=t_bd_item_info.pro_code2) as pro_code2,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S3'  and code_id=t_bd_item_info.pro_code3) as pro_code3,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S4'  and code_id=t_bd_item_info.pro_code4) as pro_code4,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S5'  and code_id=t_bd_item_info.pro_code5) as pro_code5,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S6'  and code_id=t_bd_item_info.pro_code6) as pro_code6
                  from t_im_item_sn,t_bd_item_info
                  {0}";
            var whereSql = new StringBuilder();

            // The join condition is appended first and unconditionally, so whereSql is never empty
            // and the query always gets the WHERE 1=1 prefix.
            whereSql.Append(" AND t_bd_item_info.item_no = t_im_item_sn.item_no");
            // Each filter is added only when its key exists and its trimmed value is non-blank.
            // GetParams repeats these exact tests, and SQL Server rejects a statement that
            // references an @-parameter that was not supplied, so the two lists must change
            // together.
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
                // GetParams ends this value with %, which makes the LIKE a prefix match on the
                // branch number.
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
            // grantBranch is spliced into the SQL as text, used as a single value in one branch
            // and as an IN list in another.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips every branch restriction and sees rows from all branches.
            if (currentOperId != "1001")
            {
                // left(branch_no,4) compares only the first four characters of the stored branch
                // number with the permitted branches.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A head branch sees branches whose branch_header is the permitted branch,
                        // plus the permitted branch itself when its trade_type is 1; any other
                        // branch sees only rows whose four-character prefix equals grantBranch.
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
                        // With no permitted branch, the always-false 1=2 makes the report return
                        // no rows instead of all rows.
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //全国账号登录，区域账号查看（排除分销）
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch is used as an IN list, and branches with trade_type 1
                        // are then removed.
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
                        // This is reached only with branch 0000 and isAreaLogin false, because the
                        // first branch handled every other branch number. grantBranch only gates
                        // this case, and rows are dropped when their branch prefix has a header
                        // other than 0000 or a trade_type of 1.
                        whereSql.Append(" AND left(branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
            }
            #endregion
            // GROUP BY and HAVING travel inside whereSql, so they must be appended after every
            // filter. HAVING count(item_sn)>1 keeps only groups recorded at least twice, and
            // because oper_type is grouped, the same serial under A and under B falls into
            // separate groups.
            whereSql.Append(" group by t_im_item_sn.item_sn,t_im_item_sn.item_no,oper_type,t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,t_bd_item_info.pro_code4,t_bd_item_info.pro_code5,t_bd_item_info.pro_code6 having count(item_sn)>1 ");

            string whereCondition = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";

            string result = string.Format(sql, whereCondition);
            return result;
        }

        /// <summary>
        /// The default sort by serial number places repeated serials of different items next to
        /// each other.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_sn";
        }

        /// <summary>
        /// Builds parameters under the same key tests as GetSqlString; when time is given, it caps
        /// an end date that falls on or after today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var param = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to null, the begin bound falls back to an early fixed
                // date, so the >= test passes for every row.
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
                    // An end date of today or later uses time as the bound when time is supplied.
                    // An earlier date, or a null time, runs to 23:59:59 of that day, so an end
                    // date three days ago at midnight becomes that day at 23:59:59 and the whole
                    // day is included.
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
                // The trimmed value plus % forms a prefix pattern: 01 becomes 01%, which matches
                // 01, 0101 and 01A.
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
    /// Property names equal the query's column aliases; exceptionID carries the repeat-count label,
    /// and pro_code1 to pro_code6 hold looked-up code names, not the codes themselves.
    /// </summary>
    public class RptSaleBaseFlagItemBadSnDTO : BaseReportDTO
    {
        public string item_sn { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string oper_type { get; set; }

        public string exceptionID { get; set; }

        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
    }
}
