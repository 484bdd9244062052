/*
 * Builds the SQL text, parameters, totals and default sort for a report of stored-value balance
 * operations such as recharges, reversals, transfers and bonuses. The rows come from savelist rows
 * joined to the card's member and branch, and left-joined to payment flows for the pay method and
 * the recharge salesperson. GetSqlString appends one filter for each non-blank condition, and
 * GetParams adds the matching parameter under the same test, so both must change together. Unless
 * the operator id is "1001", permission filters from GetGrantBranch, the brand scope in _sysVipSet
 * and a system setting follow the user filters. GetSumSqlString and GetDefaultSort name aliases of
 * the select.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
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
    public class RptSaveComsumSaveAppService : BaseReportAppService<RptSaveComsumSaveDTO>
    {
        /// <summary>
        /// Gives the brand-based card-type scope for the permission filters; the constructor sets
        /// it to a new VipSettingService.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptSaveComsumSaveAppService()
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
            // The inner joins drop savelist rows whose card has no member row, or whose member's
            // branch has no branch_info row. consum_amt is signed by db_flag, and send_amt is that
            // signed amount minus real_amt: db_flag 1, consum_amt 120 and real_amt 100 give
            // consum_amt 120 and send_amt 20. The p subquery gives each flow its pay_way, sale_man
            // and a pay_name taken from the first matching payment-info row, with fixed labels for
            // RMB, WXF and WZF. Rows with no flow keep '' for pay_way and pay_name through isnull.
            // recharge_sale_id is a.item_no.
            string coreSql = @"
SELECT  a.card_id ,
        a.card_no ,
        dbo.fn_getName_Tel_Show('0',c.vip_name ) as vip_name,
        c.card_type ,
        ( dbo.fn_get_card_type_name(c.card_type) ) AS type_name ,
        a.branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        a.oper_type ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        a.ope_date AS oper_date ,
        a.flow_no ,
        consum_amt = a.db_flag * a.consum_amt ,
        a.real_amt ,
        a.db_flag * a.consum_amt-a.real_amt as send_amt,
        a.remain_amt ,
        a.oper_des ,
        a.memo ,
        c.vip_spec_date1 ,
        c.vip_spec_date2 ,
        c.vip_spec_date3,
        c.sale_id,sale_name=(SELECT sale_name FROM  t_rm_saleman  WHERE sale_id=c.sale_id), 
        isnull(p.pay_way,'') as pay_way,
        isnull(p.pay_name,'') as pay_name, a.item_no as recharge_sale_id,recharge_sale_name=(SELECT sale_name FROM  t_rm_saleman  WHERE sale_id=p.sale_man),
        dbo.fn_get_branch_name(LEFT(c.branch_no, 4)) AS fakabranch_no,
        c.referrer_id,referrer_name=(SELECT vip_name FROM  t_rm_vip_info  WHERE card_id=c.referrer_id )
FROM    t_rm_vip_savelist a
        inner join t_rm_vip_info c on a.card_id = c.card_id
		inner join t_bd_branch_info as bd on bd.branch_no = c.branch_no 
        left join (
        select flow_no,t_rm_payflow.pay_way,sale_man,
        pay_name   = (select top 1 case t_bd_payment_info.pay_way  when 'RMB' then '人民币现金' 
                                                                   when 'WXF' then '线下微支付' 
                                                                   when 'ZFB' then pay_name 
                                                                   when 'CRD' then pay_name 
                                                                   when 'WZF' then '商城微支付'
                                                                   else pay_name end
                                                                   from t_bd_payment_info 
        where t_rm_payflow.pay_way = t_bd_payment_info.pay_way 
        and (t_bd_payment_info.pay_way in ('RMB','WXF','ZFB','CRD','WZF','SWX','SZF','SUP') OR t_bd_payment_info.pay_memo<>'系统默认')
        )
        from t_rm_payflow
        
        )p on a.flow_no = p.flow_no
{0}";
            StringBuilder strbWhere = new StringBuilder();
            // Fixed filters on every query: a non-zero amount (null counts as zero) and an
            // oper_des from the fixed list. Because they are always appended, the WHERE at the end
            // is always emitted.
            strbWhere.Append(" AND ISNULL(a.consum_amt, 0) <> 0");
            // Only these exact descriptions appear in the report; a new kind of balance operation
            // needs its exact text added here.
            strbWhere.Append(@" AND ( a.oper_des = '储值卡充值'
									OR a.oper_des = '储值卡反充值'
									OR a.oper_des in( '营销赠送','普通营销' ) 
                                    OR a.oper_des = '批量制卡(预存金额)'
                                    OR a.oper_des = '换卡转入余额'
                                    OR a.oper_des = '积分转储值'
                                    OR a.oper_des = '换卡余额清零'
                                    OR a.oper_des = '储值卡批量充值'
                                    OR a.oper_des = '充值赠送金额返利'
                                   )");
            // The date range applies to the savelist's ope_date, which the select exposes as
            // oper_date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND a.ope_date <= @endDate ");
            }
            // GetParams adds "%" to these LIKE values, making them prefix matches: card_id 88
            // matches 88, 880 and 88A.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters where the operation was recorded (a.branch_no); fakabranch_no
                // filters the branch the card belongs to (c.branch_no).
                strbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("fakabranch_no") && !string.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND c.branch_no LIKE @fakabranch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // mobile and referrer_no compare with '=' and get no wildcard.
                strbWhere.Append(" AND c.mobile = @mobile");
            }
            if (conditions.ContainsKey("recharge_man") && !string.IsNullOrEmpty(conditions["recharge_man"].ToObject<string>().Trim()))
            {
                // Rows with no payment flow have null p.sale_man, so this filter drops them
                // whenever recharge_man is given.
                strbWhere.Append(" AND p.sale_man LIKE @recharge_man");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The condition key sale_man is bound through the placeholder @sale_id; GetParams
                // uses the same pairing.
                strbWhere.Append(" AND c.sale_id LIKE @sale_id");
            }
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                strbWhere.Append(" AND c.referrer_id = @referrer_no");
            }
            // Operator "1001" gets no permission filters; only the user filters above apply.
            if (currentOperId != "1001")
            {
                //添加权限控制
                string branchGrant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // When sale_flag is true, only cards whose sale_id equals @sale_flag_id stay
                    // in scope, in place of the brand and branch checks. The operation-branch
                    // check below still runs.
                    strbWhere.Append(" and( c.sale_id = @sale_flag_id ) ");
                }
                else
                {
                    //获取按品牌管理权限范围
                    string brandGrant = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch "0000" with area login, the brand scope wins over the branch
                    // scope. For branch "0000" without area login, no card-scope filter is added.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        //管理员如果有品牌管理权限，则不判断门店，需要判断卡类型
                        if (!string.IsNullOrEmpty(brandGrant))
                        {
                            // brandGrant and branchGrant are placed into the SQL text as they are,
                            // so each must already be valid SQL in that position.
                            strbWhere.Append(" and c.card_type in (" + brandGrant + ") ");
                        }
                        else if (!string.IsNullOrEmpty(branchGrant))
                        {
                            // The first four characters of the card's branch are compared, so
                            // 000102 is checked as 0001.
                            strbWhere.Append(" AND left(c.branch_no,4) IN(" + branchGrant + ")");
                        }
                        else
                        {
                            // With neither grant, 1=2 leaves the report empty.
                            strbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        //管理员如果有品牌管理权限，则不判断门店，需要判断卡类型
                        if (!string.IsNullOrEmpty(brandGrant))
                        {
                            strbWhere.Append(" and c.card_type in (" + brandGrant + ") ");
                        }
                        else if (currentBranchTradeType == "1")//微商
                        {
                            // IsVipOnly is read without a key check, so conditions must contain it
                            // on this path. "0" adds, with OR, cards of branches whose isviponly
                            // is '0'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // branchGrant is compared with '=' here, so it acts as a single
                                // value. Cards qualify from branches it heads, or from itself as a
                                // trade-type-1 branch.
                                strbWhere.Append(" AND ( bd.isviponly='0' or left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchGrant + " or (trade_type = '1' and branch_no =" + branchGrant + ") ) )");
                            }
                            else
                            {
                                strbWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchGrant + " or (trade_type = '1' and branch_no =" + branchGrant + ") )");
                            }
                        }
                        else
                        {
                            // For other trade types, IsVipOnly "0" keeps every card of an
                            // isviponly '0' branch, whatever the branch.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                strbWhere.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                strbWhere.Append(" AND bd.isviponly='1'");
                                // This check uses the full c.branch_no, unlike the four-character
                                // checks elsewhere, so branchGrant must list whole branch numbers.
                                strbWhere.Append(" AND c.branch_no IN(" + branchGrant + ")");
                            }
                        }

                    }
                }
                // Runs for every branch except "0000" without area login, and also when sale_flag
                // is set. It limits where the operation was recorded (a.branch_no), separately
                // from the card checks above.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // Needed when vip_otherbranch_qty is "0" (the default when unset) or IsVipOnly
                    // is "1"; otherwise operations at any branch stay visible.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        //管理员如果有门店管理权限，并且其他门是否可查看系统变量设置了【0不可查看 1可查看】，则添加下面条件
                        if (!string.IsNullOrEmpty(branchGrant))
                        {
                            if (currentBranchTradeType == "1")//微商
                            {
                                // branchGrant acts as a single value here too, matched against
                                // branch_header or a trade-type-1 branch_no.
                                strbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchGrant + " or (trade_type = '1' and branch_no =" + branchGrant + ") )");
                            }
                            else
                            {
                                strbWhere.Append(" AND left(a.branch_no,4) IN(" + branchGrant + ")");
                            }
                        }
                        else
                        {
                            // No branch grant means 1=2 and an empty report.
                            strbWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            // The fixed filters keep the length above zero, so this always gives "WHERE 1=1"
            // followed by AND fragments.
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
            // Sums the signed consum_amt, real_amt and send_amt aliases from the select; renaming
            // any of them there means changing this text.
            return "SUM(consum_amt) AS consum_amt,SUM(real_amt) AS real_amt,SUM(send_amt) AS send_amt";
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
                    // If the end date is today or later and time was passed, that moment is the
                    // cut-off. Otherwise 23:59:59 is added, so an end date at midnight of day D
                    // includes every operation on D.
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
                // The trimmed value with "%" appended turns the LIKE filter into a prefix match.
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
                parms.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("recharge_man") && !string.IsNullOrEmpty(conditions["recharge_man"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@recharge_man", conditions["recharge_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The value comes from the sale_man condition but is bound as @sale_id, matching
                // the placeholder GetSqlString writes for that key.
                parms.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // The value is the untrimmed ToString() text of the sale_id token, or an empty
                // string when that key is absent.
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
            // Newest operations first; card_id and card_no break ties between rows with the same
            // oper_date.
            return "oper_date desc,card_id asc,card_no asc";
        }
    }

    /// <summary>
    /// One row of the report; each property name equals a column alias of the select, which also
    /// returns further columns not held here.
    /// </summary>
    public class RptSaveComsumSaveDTO : BaseReportDTO
    {
        //交易流水号
        public string flow_no { get; set; }

        //卡号id
        public string card_id { get; set; }

        //卡号
        public string card_no { get; set; }

        //卡名称
        public string vip_name { get; set; }

        //门店编号
        public string branch_no { get; set; }

        //门店名称
        public string branch_name { get; set; }

        //消费金额
        public decimal? consum_amt { get; set; }

        //实收金额
        public decimal? real_amt { get; set; }

        //余额
        public decimal? remain_amt { get; set; }

        //赠送金额
        public decimal? send_amt { get; set; }

        //营业员编号
        public string sale_id { get; set; }

        //营业员姓名
        public string sale_name { get; set; }

        //充值员姓名
        public string recharge_sale_name { get; set; }

        //操作描述
        public string oper_des { get; set; }

        //操作人
        public string oper_name { get; set; }

        //操作日期
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        //备注
        public string memo { get; set; }

        //充值方式
        public string pay_way { get; set; }

        //充值方式
        public string pay_name { get; set; }

        //会员账户属性
        public string fakabranch_no { get; set; }

        //推荐人Id
        public string referrer_id { get; set; }

        //推荐人姓名
        public string referrer_name { get; set; }
    }
}
