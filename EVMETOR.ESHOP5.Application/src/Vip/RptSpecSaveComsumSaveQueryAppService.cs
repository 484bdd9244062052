/*
 * Lists special stored-value entries one row each, with member, card type, branch, recharge record
 * and a payment name. Rows are filtered by fixed record flags, optional request filters and the
 * same operator permission rules as the summary report. GetSqlString writes the query with
 * placeholders, and GetParams supplies their values under the same key tests. GetSumSqlString
 * totals the numeric output columns. GetDefaultSort orders rows by card and then by date. The only
 * state is the vip setting service, used to read the card types allowed under area management.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 特殊储值消费统计-储值查询
    /// </summary>
    public class RptSpecSaveComsumSaveQueryAppService : BaseReportAppService<RptSpecSaveComsumSaveQueryDTO>
    {
        /// <summary>
        /// Set once in the constructor; GetSqlString reads it only to get the card-type list for
        /// area-managed members.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptSpecSaveComsumSaveQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each entry joins its member, the recharge record named by savelist_flowno, and that
            // record's branch; the card type name comes from a left join, so it is null for an
            // unknown type. valid_amt is acc_num minus dec_num, with a null dec_num read as 0:
            // acc_num 100 and dec_num 30 give 70. The outer apply takes one payflow row for the
            // recharge flow number and looks up its pay_name; if none exists, pay_name is null and
            // the entry stays. check_flag and card_status map codes to labels, and unknown codes
            // give ''.
            var sqlString = @"SELECT 
                                card_type = e.[type_name],
	                            a.card_id,   
                                c.card_no,   
                                dbo.fn_getName_Tel_Show('0',c.vip_name) as vip_name,
	                            a.acc_num, 
	                            a.real_num,    
	                            isnull(a.dec_num,0) as dec_num, 
	                            valid_amt = a.acc_num - isnull(a.dec_num,0),
	                            isnull(a.last_num,0) as last_num, 
	                            a.last_date, 
	                            check_flag=(case a.check_flag when 'C' then '类别' when 'B' then '品牌' when 'I' then '商品' when 'J' then '计次' else '' end),
	                            a.check_items,
	                            p.pay_name,
	                            d.ope_date,
	                            d.branch_no,
	                            bd.branch_name,
	                            card_status=(case c.card_status when '0' then '正常' when '2' then '挂失' when '3' then '作废' when '4' then '黑名单' when '5' then '无效' else '' end),
	                            dbo.fn_getName_Tel_Show('1',c.mobile) as mobile,
                                a.start_date,
                                a.end_date
                            FROM t_rm_vip_specsav a with(nolock)
                            inner join t_rm_vip_info c with(nolock) on a.card_id = c.card_id
                            inner join t_rm_vip_savelist d with(nolock) on a.savelist_flowno = d.flow_no
                            inner join t_bd_branch_info bd with(nolock) on d.branch_no = bd.branch_no
                            left join t_rm_vip_type e with(nolock) on e.[type_id] = c.card_type
                            outer apply (
	                            SELECT TOP 1 flow_no, pay_way, pay_name=(SELECT TOP 1 pay_name FROM t_bd_payment_info with(nolock) WHERE pay_way=t_rm_payflow.pay_way) FROM t_rm_payflow WHERE t_rm_payflow.flow_no = a.savelist_flowno
                            ) p
                            {0}";

            var condition = new StringBuilder();
            // Date, operator and branch filters act on the recharge record (d), not on the entry
            // itself. An entry is listed only if its value_type is '0' and its record is flagged
            // special.
            condition.Append(" AND d.oper_type = '4' and a.value_type='0' and d.specsav_flag = '1' ");  //储值
            // Each optional filter appears only under the same key-present, non-empty trimmed test
            // that GetParams uses, so every placeholder gets its parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND d.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND d.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no limits the member's home branch; oper_branch_no below limits the
                // branch where the recharge was made.
                condition.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_branch_no") && !string.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND d.branch_no LIKE @oper_branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                condition.Append(" AND d.oper_id LIKE @oper_id");
            }
            //业务员名称
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // sale_man is compared with the recharge record's item_no, through the @sale_id
                // placeholder that GetParams fills from sale_man.
                condition.Append(" AND d.item_no LIKE @sale_id");
            }
            // Operator "1001" gets no permission filter; any other operator is limited to its
            // granted branches or card types.
            if (currentOperId != "1001")
            {
                var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //是否业务员权限操作
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag set, only the given sale_id's members are listed, and the
                    // area and branch rules are skipped. Doubling quotes keeps the value inside
                    // its literal, and a missing key compares against ''.
                    condition.AppendFormat(" and( c.sale_id = '{0}' ) ", Convert.ToString(conditions.ContainsKey("sale_id") ? conditions["sale_id"] : "").Replace("'", "''"));
                }
                else
                {

                    //获取会员按区域管理设置的设置值
                    var VipIsManageByAreaActive = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    // Head-office area login: an area card-type list wins. Otherwise member
                    // branches are matched on their first four characters against the granted
                    // list, and an empty grant yields 1=2, which returns no rows.
                    if (currentBranchNo == "0000" && isAreaLogin != false)  //总店登录管理员
                    {   //会员按区域管理按区域控制并且会员查询类型是按区域查询
                        //获取该区域管理员可以管理的卡类型
                        if (!string.IsNullOrEmpty(VipIsManageByAreaActive))
                        {
                            condition.Append(" and c.card_type in (" + VipIsManageByAreaActive + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                            {
                                condition.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                            }
                            else
                            {
                                condition.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000") //分店登录
                    {
                        // Branch login: the card-type list wins when present; otherwise trade type
                        // "1" widens to branches headed by, or equal to, the granted branch.
                        if (!string.IsNullOrEmpty(VipIsManageByAreaActive))
                        {
                            condition.Append(" and c.card_type in (" + VipIsManageByAreaActive + ") ");
                        }
                        else
                        {
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly is read without a key check, so it must be present
                                // here. "0" also lets through records made at branches with
                                // isviponly '0'.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    condition.Append(" AND ( bd.isviponly='0' or left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    condition.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    condition.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    // This path needs a member branch fully inside the granted
                                    // list and a record branch marked isviponly '1'.
                                    condition.Append(" AND bd.isviponly='1'");
                                    condition.Append(" AND c.branch_no IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }

                //是否允许跨店交易
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // Applies to branch logins and head-office area logins. A setting of "0" (the
                    // default) or IsVipOnly "1" also limits the recharge branch, and an empty
                    // grant returns no rows.
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        //根据授权门店进行门店筛选
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                condition.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                condition.Append(" AND left(d.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            condition.Append(" AND 1=2");
                        }
                    }
                }
            }

            var whereStr = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";

            var sqlString2 = string.Format(sqlString, whereStr);

            return sqlString2;
        }

        protected override string GetSumSqlString()
        {
            // Sums the per-row output aliases. valid_amt is summed after its per-row subtraction,
            // so its total equals the summed acc_num minus the summed dec_num.
            return @"SUM(acc_num) AS acc_num,
                    SUM(real_num) AS real_num,
                    SUM(dec_num) AS dec_num,
                    SUM(valid_amt) AS valid_amt,
                    SUM(last_num) AS last_num";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // An unparsable-to-null begin date becomes 1900-01-01, keeping the range open
                // while @beginDate still has a value.
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                {
                    beginDate = beginTime.Value;
                }
                sqlParam.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                // If the end value parses to null, 9999-01-01 is used so @endDate is still bound.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // For today or a later day, with a time supplied, the bound is that time. A
                    // past day at midnight is pushed to 23:59:59, so its whole day is included.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParam.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing '%', so "12" is sent as "12%" and matches ids
                // that begin with 12.
                sqlParam.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_branch_no") && !string.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@oper_branch_no", conditions["oper_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            //业务员名称
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The sale_man value is bound under @sale_id to match the placeholder written for
                // sale_man in GetSqlString.
                sqlParam.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            return sqlParam;
        }

        /// <summary>
        /// 默认排序列
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Groups each card's entries together, oldest recharge first.
            return "card_id ASC,ope_date ASC";
        }
    }
}
