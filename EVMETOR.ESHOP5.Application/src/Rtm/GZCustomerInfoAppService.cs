/*
 * Lists customer records from t_rm_gzcustomer_temp, with optional filters on customer number,
 * name, phone and branch, plus a branch-access restriction based on the logged-in operator and
 * branch. GetSqlString writes a LIKE or = condition for each non-blank filter. GetParams adds the
 * matching parameter under the same test, so each placeholder in the SQL has a value. Name,
 * contact and phone columns pass through dbo.fn_getName_Tel_Show before being returned. No totals
 * SQL is given, and results sort by cust_no by default.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class GZCustomerInfoAppService : BaseReportAppService<GZCustomerInfoDTO>
    {
        /// <summary>
        /// 获得动态请求的sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // temp_cust_no is returned as cust_no, matching the DTO property and the default sort.
            // {0} receives either the WHERE clause or an empty string.
            string sql = "SELECT temp_cust_no AS cust_no,branch_no,dbo.fn_getName_Tel_Show('0',cust_name) as cust_name,dbo.fn_getName_Tel_Show('0',cust_man) as cust_man,dbo.fn_getName_Tel_Show('1',cust_tel) as cust_tel from t_rm_gzcustomer_temp  {0} ";
            StringBuilder builder = new StringBuilder();
            // Every appended condition starts with " AND", which the WHERE 1=1 prefix added later
            // turns into valid SQL.
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_gzcustomer_temp.temp_cust_no LIKE @cust_no");
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_gzcustomer_temp.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_gzcustomer_temp.cust_tel LIKE @cust_tel");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no is an exact match, while the other three filters use LIKE. GetParams
                // pairs this with a value that has no trailing %.
                builder.Append(" AND t_rm_gzcustomer_temp.branch_no = @branch_no");
            }
            //分店权限
            string branchGrant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // branchGrant is spliced straight into the SQL below, so it must already fit where it
            // lands: a single value after = and a list inside IN. The operator id "1001" skips
            // every branch restriction and sees all customers that match the filters.
            if (currentOperId != "1001")
            {
                // The chain below splits on whether currentBranchNo is "0000" and, if it is, on
                // isAreaLogin. Every case compares only the first four characters of a customer's
                // branch_no.
                if (!"0000".Equals(currentBranchNo))
                {//ARM登录
                    if (!string.IsNullOrEmpty(branchGrant))
                    {
                        // When IsBranchHeader holds, the query includes customers of every branch
                        // whose branch_header equals branchGrant, plus the branch numbered
                        // branchGrant if its trade_type is '1'. Otherwise it includes only
                        // branchGrant itself.
                        if (IsBranchHeader(currentBranchNo))//如果为分店标识，则取出其下客户资料，否则取本店客户资料
                        {
                            builder.Append(" AND left(t_rm_gzcustomer_temp.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchGrant + " or (trade_type = '1' and branch_no =" + branchGrant + ") )");
                        }
                        else
                        {
                            builder.Append(" AND left(t_rm_gzcustomer_temp.branch_no,4)=" + branchGrant);
                        }
                    }
                    else
                    {
                        // An empty grant appends 1=2, which is false for every row, so the query
                        // returns nothing rather than everything.
                        builder.Append(" AND 1=2");
                    }
                }
                else if ("0000".Equals(currentBranchNo) && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchGrant))
                    {
                        // Limits results to the granted list, then removes branches with
                        // trade_type '1' even if they are in that list.
                        builder.Append(" AND left(t_rm_gzcustomer_temp.branch_no,4) IN(" + branchGrant + ")");
                        builder.Append(" AND left(t_rm_gzcustomer_temp.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        builder.Append(" AND 1=2");
                    }
                }
                else if ("0000".Equals(currentBranchNo))
                {//门店为总部
                    if (!string.IsNullOrEmpty(branchGrant))
                    {
                        // This case is reached only for "0000" with isAreaLogin false. branchGrant
                        // must be non-empty but is not used in the condition, which excludes
                        // branches whose branch_header is not '0000' or whose trade_type is '1'.
                        builder.Append(" AND left(t_rm_gzcustomer_temp.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        builder.Append(" AND 1=2");
                    }
                }
            }
            // With no filters and the "1001" operator, builder stays empty and no WHERE is
            // written. Otherwise, for example, a cust_no filter alone gives " WHERE 1=1  AND
            // t_rm_gzcustomer_temp.temp_cust_no LIKE @cust_no".
            string conditionStr = builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder.ToString()) : "";
            string result = string.Format(sql, conditionStr);
            return result;
        }
        /// <summary>
        /// 获得合计
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Returns null, so this report supplies no sum columns.
            return null;
        }
        /// <summary>
        /// 获得默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "cust_no";
        }
        /// <summary>
        /// 获得请求参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            #region 全局
            //客户编号
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                // Customer number, name and phone become prefix patterns, so " 13 " is sent as
                // "13%". Each parameter is added under the same key and blank test as its
                // condition in GetSqlString.
                list.Add(new SqlParameter("@cust_no", (conditions["cust_no"].ToObject<string>().Trim() + "%")));
            }
            //分店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // No % is added here, matching the = comparison in GetSqlString.
                list.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim())));
            }
            //客户名称
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@cust_name", (conditions["cust_name"].ToObject<string>().Trim() + "%")));
            }
            //客户电话
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@cust_tel", (conditions["cust_tel"].ToObject<string>().Trim() + "%")));
            }
            #endregion
            return list;
        }
    }

    /// <summary>
    /// 客户信息查询
    /// </summary>
    public class GZCustomerInfoDTO : BaseReportDTO
    {
        public string cust_no { get; set; }
        public string branch_no { get; set; }
        public string cust_name { get; set; }
        public string cust_man { get; set; }
        public string cust_tel { get; set; }
    }
}
