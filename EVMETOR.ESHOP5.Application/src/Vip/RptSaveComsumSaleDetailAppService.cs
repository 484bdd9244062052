/*
 * Builds the SQL text, parameters, totals column and default sort for a report of stored-value
 * card payments. The rows are payment-flow rows paid with way 'SAV', joined to the paying card's
 * member record. GetSqlString appends one filter for each non-blank condition, and GetParams adds
 * the matching SqlParameter under the same non-blank test, so the two must change together: a
 * placeholder appended without its parameter makes the query fail. Unless the operator id is
 * "1001", permission filters from GetGrantBranch, the brand scope from _sysVipSet and a system
 * setting are added after the user filters. GetSumSqlString and GetDefaultSort name column aliases
 * of the select.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 储值卡消费明细 应用服务
    /// </summary>
    public class RptSaveComsumSaleDetailAppService : BaseReportAppService<RptSaveComsumSaleDetailDTO>
    {
        /// <summary>
        /// Gives the brand-based card-type scope used by the permission filters; the constructor
        /// sets it to a new VipSettingService.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptSaveComsumSaleDetailAppService()
        {
            this._sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 获取对应的SQL
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each row is one payment flow. Member and branch come through LEFT JOINs, so a flow
            // whose pay_card has no member row still appears with null card columns unless a
            // filter on a.* removes it. Signs follow sell_way: sale_amount is negated only for
            // 'B', while pay_amount is kept only for 'A' and negated for every other value. For
            // example, a 'B' row with 50 and 50 gives -50 and -50. remain_amt is the smallest
            // remain_amt among savelist rows with the same flow_no and specsav_flag '0', or null
            // when there are none. {0} receives the WHERE clause.
            string coreSql = @"SELECT b.flow_no, a.card_id, a.card_no, dbo.fn_getName_Tel_Show('0',a.vip_name ) as vip_name, a.card_type,
dbo.fn_get_card_type_name(a.card_type) AS type_name,
dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS fakabranch_no,
CASE b.sell_way WHEN 'B' THEN -b.sale_amount ELSE b.sale_amount END AS sale_amount,
CASE b.sell_way WHEN 'A' THEN b.pay_amount ELSE -b.pay_amount END AS pay_amount,
(SELECT MIN(s.remain_amt) FROM t_rm_vip_savelist s WHERE s.flow_no = b.flow_no AND s.specsav_flag = '0') AS remain_amt
FROM t_rm_payflow b
LEFT JOIN t_rm_vip_info a ON a.card_id = b.pay_card 
LEFT JOIN t_bd_branch_info bd ON bd.branch_no = a.branch_no 
{0}
";
            StringBuilder strbWhere = new StringBuilder();
            // Fixed filter added to every query, so the builder is never empty and the WHERE
            // clause at the end is always emitted.
            strbWhere.Append(" AND b.pay_way = 'SAV' AND b.memo NOT LIKE '专项%'");
            // Each optional filter needs the key to be present and its trimmed text to be
            // non-blank; GetParams uses the same test for the parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND b.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND b.oper_date <= @endDate ");
            }
            // GetParams adds "%" to these LIKE values, which makes them prefix matches: a card_id
            // of 123 matches 123, 1230 and 123AB.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("fakabranch_no") && !string.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND a.branch_no LIKE @fakabranch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND b.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // mobile and referrer_no use '=' and get no wildcard, so they match exactly.
                strbWhere.Append(" AND a.mobile = @mobile");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND a.sale_id LIKE @sale_man");
            }
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND a.referrer_id = @referrer_no");
            }
            // Operator "1001" skips every permission filter below; for that id only the user
            // filters above limit the rows.
            if (currentOperId != "1001")
            {
                //添加权限控制
                string branchGrant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, the card scope becomes only cards whose sale_id equals
                // @sale_flag_id, in place of the brand and branch checks. The transaction-branch
                // check further down still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    strbWhere.Append(" and( a.sale_id = @sale_flag_id ) ");
                }
                else
                {
                    //获取按品牌管理权限范围
                    string brandGrant = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch "0000" with area login, the brand scope wins over the branch
                    // scope. For branch "0000" without area login, no card-scope filter is added
                    // at all.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        //管理员如果有品牌管理权限，则不判断门店，需要判断卡类型
                        if (!string.IsNullOrEmpty(brandGrant))
                        {
                            // brandGrant and branchGrant are placed into the SQL text as they are,
                            // so each must already be valid SQL where it lands.
                            strbWhere.Append(" and a.card_type in (" + brandGrant + ") ");
                        }
                        else if (!string.IsNullOrEmpty(branchGrant))
                        {
                            // Only the first four characters of the issuing branch are compared,
                            // so a branch_no of 000102 is checked as 0001.
                            strbWhere.Append(" AND left(a.branch_no,4) IN(" + branchGrant + ")");
                        }
                        else
                        {
                            // With neither a brand nor a branch grant, 1=2 makes the report empty.
                            strbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        //管理员如果有品牌管理权限，则不判断门店，需要判断卡类型
                        if (!string.IsNullOrEmpty(brandGrant))
                        {
                            strbWhere.Append(" and a.card_type in (" + brandGrant + ") ");
                        }
                        else if (currentBranchTradeType == "1")//微商
                        {
                            // IsVipOnly is read without a key check, so conditions must contain it
                            // on this path. "0" widens the scope with OR to cards of branches
                            // whose isviponly is '0'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // For trade type "1", branchGrant is compared with '=', so it acts
                                // as one value. Cards qualify if they were issued by a branch it
                                // heads, or by itself as a trade-type-1 branch.
                                strbWhere.Append(" AND ( bd.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchGrant + " or (trade_type = '1' and branch_no =" + branchGrant + ") ) )");
                            }
                            else
                            {
                                strbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchGrant + " or (trade_type = '1' and branch_no =" + branchGrant + ") )");
                            }
                        }
                        else
                        {
                            // For other trade types, IsVipOnly "0" keeps every card whose issuing
                            // branch has isviponly '0', whatever the branch.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                strbWhere.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                // Otherwise, only isviponly '1' branches inside branchGrant
                                // qualify, compared on the full branch_no rather than its first
                                // four characters.
                                strbWhere.Append(" AND bd.isviponly='1'");
                                strbWhere.Append(" AND a.branch_no IN(" + branchGrant + ")");
                            }
                        }
                    }
                }
                // True for every branch except "0000" without area login. This check limits where
                // the payment was taken (b.branch_no), separately from the card checks above, and
                // it also runs when sale_flag is set.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // Applies when vip_otherbranch_qty is "0" (the default passed when it is
                    // unset) or IsVipOnly is "1"; otherwise payments taken at any branch stay
                    // visible.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        //管理员如果有门店管理权限，并且其他门是否可查看系统变量设置了【0不可查看 1可查看】，则添加下面条件
                        if (!string.IsNullOrEmpty(branchGrant))
                        {
                            if (currentBranchTradeType == "1")//微商
                            {
                                strbWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchGrant + " or (trade_type = '1' and branch_no =" + branchGrant + ") )");
                            }
                            else
                            {
                                strbWhere.Append(" AND left(b.branch_no,4) IN(" + branchGrant + ")");
                            }
                        }
                        else
                        {
                            // An empty branch grant gives 1=2 and so an empty report.
                            strbWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            // The fixed filter keeps the length above zero, and "WHERE 1=1" lets every appended
            // fragment start with AND.
            string strWhere = strbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strbWhere.ToString()) : "";
            //返回完整拼接之后的SQL
            string strSql = string.Format(coreSql, strWhere);
            return strSql;
        }

        /// <summary>
        /// 获取需要统计的列
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The total row sums only pay_amount, the signed alias from the select; renaming that
            // alias means changing this text.
            return "SUM(pay_amount) AS pay_amount";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="time"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Lower bound used when the non-blank value converts to a null DateTime.
                DateTime beginLftDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginLftDate = beginDate.Value;
                }
                parms.Add(new SqlParameter("@beginDate", beginLftDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Upper bound used when the non-blank value converts to a null DateTime.
                DateTime endRgtDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // If the end date is today or later and the caller passed time, that moment is
                    // the cut-off. Otherwise 23:59:59 is added to the end date, so an end date at
                    // midnight of day D covers all of D.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endRgtDate = time.Value;
                    }
                    else
                    {
                        DateTime tmpEndDate = Convert.ToDateTime(endDate.Value);
                        endRgtDate = tmpEndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parms.Add(new SqlParameter("@endDate", endRgtDate));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trimmed value plus "%" turns the LIKE in GetSqlString into a prefix match.
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fakabranch_no") && !string.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@fakabranch_no", conditions["fakabranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // No wildcard here, because the matching filter compares mobile with '='.
                parms.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // The value is the ToString() text of the sale_id token, not trimmed, or an empty
                // string when that key is missing.
                parms.Add(new SqlParameter("@sale_flag_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return parms;
        }

        /// <summary>
        /// 获取默认排序条件
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorts by the signed sale_amount, largest first, so negated rows come last.
            return "sale_amount desc";
        }
    }


    /// <summary>
    /// One row of the report; each property name equals a column alias of the select in
    /// GetSqlString.
    /// </summary>
    public class RptSaveComsumSaleDetailDTO : BaseReportDTO
    {
        //会员卡号
        public string card_no { get; set; }

        //会员名称
        public string vip_name { get; set; }

        //交易流水号
        public string flow_no { get; set; }

        //实付
        public decimal? pay_amount { get; set; }

        //销售金额
        public decimal? sale_amount { get; set; }

        //卡类 描述
        public string type_name { get; set; }

        //会员id
        public string card_id { get; set; }

        //会员账户属性
        public string fakabranch_no { get; set; }

        //剩余款额
        public decimal? remain_amt { get; set; }
    }
}
