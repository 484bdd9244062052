/*
 * Builds the mini-shop order report query and its SQL parameters for the BaseReportAppService base
 * class, which also takes the total expression and default sort from this class. GetSqlString
 * joins each order header to its lines, items, branch, checking operator, member and pay flow. It
 * then splices optional filters and permission clauses into a {0} slot in the WHERE. GetParams
 * must supply a parameter for every @name the SQL text uses, under the same key checks, so the two
 * methods have to change together.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Text;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    // 微商城订单查询 业务逻辑层
    public class WScanOrderQueryAppService : BaseReportAppService<WScanOrderQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string strSql = "";
            StringBuilder strWhere = new StringBuilder();
            // Left joins to order lines and pay flow yield one row per line per pay flow record,
            // so header columns such as tot_amt repeat on each row. The CASE expressions turn
            // stored codes into text labels, and any pay_type code not listed becomes NULL.
            strSql = @"select
	a.orderno, 
	a.orderman, 
	a.ordertel, 
	a.tot_amt, 
	case a.pay_type when '0' then '线下支付' when '1' then '储值卡支付' when '2' then '微信支付' end pay_type, 
	a.operdate, 
	case a.paystatus when '0' then '未支付' when '1' then '已支付' end paystatus,
    c.branch_no as branch_no,
	c.branch_name as branch_name,
	case a.check_status when '1' then '已验货' else '未验货' end check_status,
	o.oper_name oper_name,
	check_date,
	b.itemno,
	b.item_name,
	b.ordernum,
	b.saleprice,
	b.oldprice,
	a.card_id,
	v.vip_name,
    pf.flow_no
from wxasf_order_master a left join t_sys_operator o on a.check_oper = o.oper_id
	left join t_rm_vip_info v on a.card_id = v.card_id
    left join wxasf_order_detail b on b.orderno = a.orderno
    left join t_bd_item_info d on d.item_no=b.itemno
	left join t_bd_branch_info c on c.branch_no = a.branch_no
    left join t_rm_payflow pf on pf.orderno=a.orderno
	where (a.operdate between @beginDate and @endDate)
    {0}
";

            // Each filter is added only when its key is present and non-blank after trimming.
            // GetParams applies the same test, so a clause never appears without its parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE makes this a prefix match because GetParams appends "%", so "01" also
                // matches "0101".
                strWhere.Append(" and a.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("divSheetStatus") && !string.IsNullOrEmpty(conditions["divSheetStatus"].ToObject<string>().Trim()))
            {
                strWhere.Append(" and a.check_status=@divSheetStatus ");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" and a.orderno=@sheet_no ");
            }
            //权限过滤
            string strByBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(strByBranch);

            string strByClass = GrantByClass("d", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(strByClass);

            string strByBrand = GrantByBrand("d", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(strByBrand);

            string strConditions = strWhere.Length > 0 ? strWhere.ToString() : "";
            // string.Format fills {0} with the joined conditions, or with nothing so only the date
            // range remains; any other brace added to the SQL text would make Format throw.
            string strResult = string.Format(strSql, strConditions);
            return strResult;

        }

        // 实现父类统计字段
        protected override string GetSumSqlString()
        {
            // The base class uses this as the total expression, summing the tot_amt column of the
            // result rows.
            return "SUM(tot_amt) AS tot_amt";
        }

        // 数据字段默认排序字段
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 获取SQL参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> prams = new List<SqlParameter>();
            // A missing or blank date adds no parameter. A value that converts to null falls back
            // to 1900-01-01 as the lower bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tmpBeginDate != null)
                {
                    bDate = tmpBeginDate.Value;
                }
                prams.Add(new SqlParameter("@beginDate", bDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpEndDate = conditions["endDate"].ToObject<DateTime?>();
                // 9999-01-01 is the upper bound used when the end value converts to null.
                DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tmpEndDate != null)
                {
                    #region 结束日期转换为当前时间并精确到秒
                    // An end date at or after the current time is replaced by the caller-supplied
                    // time when one is given, so such ranges stop at that time.
                    if (DateTime.Compare(tmpEndDate.Value, DateTime.Now) >= 0 && time != null)
                    {//未来时间不可查询，以系统当前时间查询
                        eDate = time.Value;
                        if (DateTime.Compare(tmpEndDate.Value, DateTime.Now) < 0)
                        {
                            eDate = tmpEndDate.Value;
                        }
                    }
                    else
                    {
                        // Otherwise a value with a time part is kept as is. A bare date at
                        // midnight is widened to 23:59:59 of that day, so the whole day falls
                        // inside BETWEEN.
                        if (tmpEndDate.Value.TimeOfDay.Ticks > 0)
                        {
                            eDate = tmpEndDate.Value;
                        }
                        else
                        {//加上23:59:59，代表结束日期
                            eDate = tmpEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                    #endregion
                }

                prams.Add(new SqlParameter("@endDate", eDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" gives the prefix match used by the LIKE clause in GetSqlString.
                prams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divSheetStatus") && !string.IsNullOrEmpty(conditions["divSheetStatus"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@divSheetStatus", conditions["divSheetStatus"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim()));
            }

            return prams;
        }
    }
}
