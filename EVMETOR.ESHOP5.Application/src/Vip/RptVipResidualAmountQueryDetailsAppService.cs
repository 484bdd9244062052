/*
 * Builds the SQL and parameters for a report of VIP card balances. Each row is a card with its
 * type name, its branch name, a status label and its balance as returned by fn_get_residual_amt.
 * GetSqlString assembles a WHERE clause from optional request conditions, then narrows it to the
 * operator's card-type or branch scope. GetParams supplies a value for every @name placeholder,
 * using the same key test, so the two methods must stay in step. GetSumSqlString totals the
 * balance column, and GetDefaultSort orders rows by the largest balance first.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipResidualAmountQueryDetailsAppService : BaseReportAppService<RptVipResidualAmountQueryDetailsDTO>
    {
        /// <summary>
        /// Holds the VIP settings service that GetSqlString asks for the card-type list limiting
        /// what the operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipResidualAmountQueryDetailsAppService()
        {
            // Each report service instance creates its own concrete VipSettingService.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the fixed select with {0} replaced either by a WHERE clause or by an empty
        /// string when no filter applies.
        /// </summary>
        protected override string GetSqlString(Dictionary<string,JToken> conditions,string currentOperId,string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the WHERE clause. The CASE maps status codes '0' to '4' to display
            // labels, so any other code yields NULL. Both joins are LEFT joins, so a card with no
            // matching type or branch row is still listed, with a NULL name.
            string sql = @"
                                SELECT a.card_id,a.card_no,b.type_name as card_type,a.vip_name,c.branch_name,
                                CASE a.card_status WHEN '0' THEN '正常' WHEN '1' THEN '无效' WHEN '2' THEN '挂失' WHEN '3' THEN '作废' WHEN '4' THEN '黑名单' END AS card_status,
                                dbo.fn_get_residual_amt(residual_amt) AS residual_amt
                                FROM dbo.t_rm_vip_info a
                                LEFT JOIN dbo.t_rm_vip_type b ON a.card_type=b.type_id
                                LEFT JOIN t_bd_branch_info c ON a.branch_no = c.branch_no
                                {0} ";


            StringBuilder sbWhere = new StringBuilder();
            // A filter is appended only when its key is present and its trimmed value is
            // non-empty. GetParams uses the identical test, so a placeholder is never emitted
            // without its parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND a.vip_start_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND a.vip_start_date <= @endDate ");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no = @vipbranch_no ");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // GetParams appends '%' to the value, making this a prefix match: "8801" matches
                // "880123".
                sbWhere.Append(" AND a.card_no like @card_no ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_type = @card_type ");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_status = @card_status ");
            }

            // The returned text is spliced directly into the SQL below, both inside IN(...) and
            // after '='.
            string banchGrantSql = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin,currentAreaNo, false);

            // Operator "1001" skips every scope rule below and sees all cards that match the
            // request filters.
            if (currentOperId != "1001")
            {
                //管理范围优先于门店权限
                string vipTypeID = _sysVipSet.IsVipManageByAreaActive(currentOperId,currentBranchNo,isAreaLogin,currentAreaNo);
                // When the operator is logged in by area at branch "0000", a card-type list takes
                // precedence over the branch grant list. With neither available, "1=2" matches no
                // row, so the report comes back empty.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(vipTypeID))
                    {
                        sbWhere.Append(" and a.card_type in (" + vipTypeID + ") ");
                    }
                    else if (!string.IsNullOrEmpty(banchGrantSql))
                    {
                        sbWhere.Append(" AND a.branch_no IN(" + banchGrantSql + ")");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    //如果有会员卡类型权限那么考虑使用会员卡类型权限
                    if (!string.IsNullOrEmpty(vipTypeID))
                    {
                        // Outside branch "0000", a card-type list likewise replaces every
                        // branch-based rule that follows.
                        sbWhere.Append(" and a.card_type in (" + vipTypeID + ") ");
                    }
                    else if (currentBranchTradeType == "1")
                    {
                        //加盟商响应总部 会员门店按照总部过滤
                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            // For trade type "1", IsVipOnly is read without a ContainsKey check,
                            // so the key must be present. The value "0" additionally admits cards
                            // from any branch whose isviponly is '0'. Otherwise only branches
                            // headed by the granted branch, or trade-type-"1" branches with that
                            // number, qualify.
                            sbWhere.Append(" AND ( c.isviponly='0' or a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + banchGrantSql
                                + " or (trade_type = '1' and branch_no =" + banchGrantSql + ") ) )");
                        }
                        else
                        {
                            sbWhere.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + banchGrantSql
                                + " or (trade_type = '1' and branch_no =" + banchGrantSql + ") )");
                        }
                    }
                    else if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                    {
                        // IsVipOnly "0" limits the report to cards from branches flagged isviponly
                        // '0', with no branch-grant check.
                        sbWhere.Append(" AND c.isviponly='0'");
                    }
                    else
                    {
                        sbWhere.Append(" AND c.isviponly='1'");
                        // Any other IsVipOnly value restricts rows to granted branches, or returns
                        // no rows when the grant list is empty.
                        sbWhere.Append(!string.IsNullOrEmpty(banchGrantSql) ? " AND a.branch_no IN(" + banchGrantSql + ")" : " AND 1=2");
                    }
                }
            }
            // "1=1" lets every appended fragment start with AND. For example, with only card_no
            // set, the result is " WHERE 1=1  AND a.card_no like @card_no ".
            string whereS = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            string sqlNew = string.Format(sql, whereS);
            return sqlNew;
        }
        protected override string GetSumSqlString()
        {
            // Sums the residual_amt output column, which is the value after fn_get_residual_amt
            // has been applied.
            return @" SUM(residual_amt) AS residual_amt ";
        }
        /// <summary>
        /// Builds values for the placeholders GetSqlString added. The time argument only affects
        /// the end-date bound.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParamList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? time1 = conditions["beginDate"].ToObject<DateTime?>();
                // If beginDate is present but converts to null, the bound falls back to
                // 1900-01-01, which admits every earlier start date.
                DateTime t1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (time1.HasValue)
                {
                    t1 = time1.Value;
                }
                sqlParamList.Add(new SqlParameter("@beginDate", t1));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? time2 = conditions["endDate"].ToObject<DateTime?>();
                DateTime t2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (time2.HasValue)
                {
                    // An end date on or after today uses the supplied time as the upper bound. Any
                    // earlier date is stretched to 23:59:59 of that day, so rows from the whole
                    // final day are included. A null conversion leaves the bound at 9999-01-01.
                    if (DateTime.Compare(time2.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        t2 = time.Value;
                    }
                    else
                    {
                        t2 = time2.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParamList.Add(new SqlParameter("@endDate", t2));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the LIKE in GetSqlString into a prefix search.
                sqlParamList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim()));
            }
            return sqlParamList;
        }
        protected override string GetDefaultSort()
        {
            // Rows are listed from the largest balance to the smallest.
            return "residual_amt desc";
        }
    }
    /// <summary>
    /// Row shape for this report. Most property names match the select's column aliases.
    /// </summary>
    public class RptVipResidualAmountQueryDetailsDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// Null when the card's branch_no has no matching row in t_bd_branch_info, because that
        /// join is a LEFT join.
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡面号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 卡类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// VIP姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 卡状态
        /// </summary>
        public string card_status { get; set; }
        /// <summary>
        /// 余额
        /// </summary>
        public decimal? residual_amt { get; set; }
    }
}
