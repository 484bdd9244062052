/*
 * Builds the query, parameters, totals and default order for a points-flow report over member
 * point ledger rows. Each row shows the signed point change, the related sale amount and the
 * stored-value amount recorded under the same flow number. GetSqlString composes a WHERE clause
 * from optional filters and an operation-type choice. For every operator but one, it also adds
 * data-permission rules based on the caller's branch, area login, member-management setting and a
 * system setting. GetParams binds the placeholders those filters use. The permission rules insert
 * values from GetGrantBranch and the VIP setting service directly into the SQL text, while
 * user-entered filters pass through parameters.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptScoreFlowAppService : BaseReportAppService<RptScoreFlowDTO>
    {
        /// <summary>
        /// Member-setting service consulted for card-type based member management. It is created in
        /// the constructor and read only by GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptScoreFlowAppService()
        {
            this._sysVipSet = new VipSettingService();
        }
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // sub_amt takes sale_amount only for the two member-consumption labels and is 0
            // otherwise. acc_num is the point count signed by db_flag, so a db_flag of -1 with 20
            // points gives -20. consum_amt sums signed stored-value amounts from t_rm_vip_savelist
            // rows with the same flow_no, card_id and branch_no, and is 0 when there are none.
            // branch_name is looked up from the first four characters of branch_no. Alias b is the
            // ledger row's branch and supplies isviponly below.
            string sql = @"
  SELECT a.flow_id ,
        a.card_id ,dbo.fn_getName_Tel_Show('0',d.vip_name) as card_name,
        a.card_no ,
        a.card_type ,
        ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
        a.branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        ISNULL(a.flow_no, '') AS flow_no ,
        ( CASE a.oper_des
            WHEN '会员消费积分' THEN ISNULL(a.sale_amount, 0)
            WHEN '会员消费' THEN ISNULL(a.sale_amount, 0)
            ELSE 0
          END ) AS sub_amt ,
        a.oper_type ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        a.ope_date ,
        acc_num = a.db_flag * ISNULL(a.acc_num, 0) ,
        a.oper_des ,
        a.memo ,
        ISNULL(( SELECT SUM(db_flag * consum_amt)
                 FROM   t_rm_vip_savelist
                 WHERE  t_rm_vip_savelist.flow_no = a.flow_no
                        AND t_rm_vip_savelist.card_id = a.card_id
                        AND t_rm_vip_savelist.branch_no = a.branch_no
               ), 0) AS consum_amt
 FROM   t_rm_vip_acclist a
        LEFT JOIN t_rm_vip_info AS d ON a.card_id = d.card_id
		LEFT JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
{0}";
            // No fixed filter is appended. With no conditions and operator 1001, strWhere stays
            // empty and no WHERE is emitted.
            StringBuilder strWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // card_no is filtered on member info rather than on the ledger row, so ledger rows
                // without a matching member drop out when this filter is set.
                strWhere.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                // Each value selects a fixed combination of oper_type and oper_des; any other
                // value adds nothing. Value 4 maps to ledger oper_type 1 or the gift-exchange
                // deduction label. Value 2 excludes reward and sign-in points, which values 5 and
                // 7 select instead.
                string oper_type = conditions["oper_type"].ToObject<string>().Trim();
                switch (oper_type)
                {                    
                    case "2"://抵扣积分
                        strWhere.Append(" AND (a.oper_type ='2' AND a.oper_des <> '积分奖励' AND a.oper_des <> '签到赠送积分')");
                        break;
                    case "3"://积分付款
                        strWhere.Append(" AND ( a.oper_type = '3' AND a.oper_des = '积分付款')");
                        break;
                    case "4"://积分兑换
                        strWhere.Append(" AND (a.oper_type = '1' OR  a.oper_des='兑换礼品减积分')");
                        break;
                    case "5"://奖励积分
                        strWhere.Append(" AND ( a.oper_type = '2' AND a.oper_des='积分奖励')");
                        break;
                    case "7"://签到赠送积分
                        strWhere.Append(" AND ( a.oper_type = '2' AND a.oper_des='签到赠送积分')");
                        break;
                    default://全部积分

                        break;
                }
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim() ))
            {
                strWhere.Append(" AND d.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND d.card_status like @card_status");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND d.sale_id LIKE @sale_man");
            }

            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                // Exact match; GetParams adds no % for referrer_no.
                strWhere.Append(" AND d.referrer_id = @referrer_no");
            }

            // The rules below apply to every operator id except 1001. Rows for 1001 are limited
            // only by the filters above.
            if (currentOperId != "1001")//根据当前登录人权限设置数据权限
            {
                // The returned grant text is placed verbatim inside IN lists and equality tests
                // below, so it must already be valid SQL list text.
                string branceDataJur = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);//查看当前用户的数据权限

                // When sale_flag is true, only the salesman restriction is applied and all branch
                // rules are skipped. GetParams always binds @sale_id.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())//按业务员查询
                {
                    strWhere.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is used as a card_type IN list and takes precedence over
                    // the branch rules.
                    string IsVipManageActive = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For an area login at branch 0000, the card-type list is used if set.
                    // Otherwise the rows are limited to the grant's branch prefixes, and failing
                    // both, 1=2 returns no rows.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(IsVipManageActive))
                        {
                            strWhere.Append(" and d.card_type in (" + IsVipManageActive + ") ");
                        }
                        else if (!string.IsNullOrEmpty(branceDataJur))
                        {
                            strWhere.Append(@" AND left(d.branch_no,4) IN(" + branceDataJur + ")");
                        }
                        else
                        {
                            strWhere.Append(@" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // For any other branch, the card-type list comes first, then rules by
                        // trade type and IsVipOnly. IsVipOnly is read without a key check, so it
                        // must be present in conditions on these paths.
                        if (!string.IsNullOrEmpty(IsVipManageActive))//按发卡机构管理
                        {
                            strWhere.Append(" and d.card_type in (" + IsVipManageActive + ") ");
                        }
                        else if (currentBranchTradeType == "1")//当前为门店
                        {                            
                            // IsVipOnly 0 also admits rows whose ledger branch has isviponly 0.
                            // Otherwise, only members whose four-character branch prefix is a
                            // branch headed by the grant, or the grant itself with trade_type 1,
                            // are kept.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//除外
                            {//门店会员，门店选择的会员
                                strWhere.Append(@" AND ( b.isviponly='0' or left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branceDataJur + " or (trade_type = '1' and branch_no =" + branceDataJur + ") ) )");
                            }
                            else//仅此
                            {//门店会员，门店选择的会员
                                strWhere.Append(@" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branceDataJur + " or (trade_type = '1' and branch_no =" + branceDataJur + ") )");
                            }

                        }
                        else if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {//公司会员，门店选择的会员
                            // Trade types other than 1 with IsVipOnly 0 keep only ledger branches
                            // flagged isviponly 0.
                            strWhere.Append(@" AND b.isviponly='0'");
                        }
                        else
                        {//公司门店会员
                            // Any other IsVipOnly value requires flag 1 and requires the member's
                            // full branch_no to be in the grant.
                            strWhere.Append(@" AND b.isviponly='1'");
                            strWhere.Append(@" AND d.branch_no IN(" + branceDataJur + ")");
                        }
                    }
                    // Second stage, which restricts the ledger row's own branch in addition to the
                    // member-based rules. It runs for any branch other than 0000 and for an area
                    // login at 0000.
                    if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                    {
                        // Applies when the vip_otherbranch_qty setting reads 0 or IsVipOnly is 1.
                        // The first four characters of a.branch_no must then fall within the
                        // grant, or under it for trade type 1. An empty grant yields 1=2, which
                        // returns no rows.
                        if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                        {//跨门店调取会员及查询仅此会员
                            if (!string.IsNullOrEmpty(branceDataJur))
                            {
                                if (currentBranchTradeType == "1")//当前为门店
                                {
                                    strWhere.Append(@" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branceDataJur + " or (trade_type = '1' and branch_no =" + branceDataJur + ") )");
                                }
                                else
                                {
                                    strWhere.Append(@" AND left(a.branch_no,4) IN(" + branceDataJur + ")");
                                }
                            }
                            else
                            {
                                strWhere.Append(@" AND 1=2");
                            }
                        }
                    }
                }
            }

            // WHERE 1=1 lets each clause begin with AND. An empty builder leaves the query
            // unfiltered.
            string where = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";

            string result = string.Format(sql, where);
            return result;
        }

        /// <summary>
        /// Totals over the sub_amt and acc_num aliases; consum_amt is not summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sub_amt) AS sub_amt,SUM(acc_num) AS acc_num";
        }

        /// <summary>
        /// Binds parameters under the same non-blank tests GetSqlString uses. mobile, card_status
        /// and sale_man get a trailing % for prefix matching.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dates = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (dates.HasValue)
                {
                    beginDate = dates.Value;
                }
                sqlParam.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate1 = conditions["endDate"].ToObject<DateTime?>();
                // An end date before today is extended to 23:59:59. An end date of today or later
                // uses time when time is supplied. A null conversion keeps the year-9999 ceiling.
                DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate1.HasValue)
                {//如果查询截止日期包含了今天，那么时间为当前时间
                    if (DateTime.Compare(endDate1.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endDate1.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParam.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<string>().Trim()));
            }

            // Added unconditionally, as an empty string when the key is absent, because the
            // sale_flag clause references @sale_id whenever it is emitted.
            sqlParam.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            return sqlParam;
        }
        /// <summary>
        /// Orders by card so each card's flow rows are grouped.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id asc,card_no asc";
        }
    }
    /// <summary>
    /// One report row; its properties match the query aliases, and ope_date keeps the ledger column
    /// name.
    /// </summary>
    public class RptScoreFlowDTO : BaseReportDTO
    {
        public string card_no { get; set; }
        public string card_name { get; set; }
        public string flow_no { get; set; }
        public Nullable<decimal> sub_amt { get; set; }
        public Nullable<decimal> acc_num { get; set; }
        public string oper_des { get; set; }
        public string type_name { get; set; }
        public string card_id { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<System.DateTime> ope_date { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        public string memo { get; set; }
    }
}
