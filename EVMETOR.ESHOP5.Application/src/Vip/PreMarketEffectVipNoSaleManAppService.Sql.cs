/*
 * Builds the SQL text and parameters for a coupon-campaign effect report, with one row per plan
 * and coupon type. GetSqlString fills three placeholders in a fixed template from the filter
 * dictionary, the branch grants and the item data rights. GetParams turns the same dictionary into
 * SqlParameter values. Both methods test each key with identical conditions, so every @name the
 * SQL uses gets a value. Gift counts come from issued coupons, and sale counts come from sales
 * flows tied to coupons with status '3'.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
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
    /// 营销活动效果报表——促销员单号
    /// </summary>
    public partial class PreMarketEffectVipNoSaleManAppService : BaseReportAppService<PreMarketEffectVipNoSaleManDTO>
    {
        #region 重写方法
        /// <summary>
        /// Returns the finished query. Each filter becomes an SQL fragment appended to one of three
        /// builders, and the builders are then substituted for {0}, {1} and {2}. Fragments refer to
        /// parameters by name only, except the branch and data-right lists, which are spliced in as
        /// text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                                bool isAreaLogin, string currentAreaNo)
        {
            // {0} appears twice, in the inner coupon subquery and in the outer WHERE, so the plan
            // date, name and branch filters limit both the issued coupons and the sales matched to
            // them. {2} filters only the sales subquery; because b is left-joined, rows it drops
            // lower sale_cnt and sale_amount but keep the plan row. Sales with sell_way 'B' count
            // negatively: a sale of 100 and a 'B' row of 30 give 70. gift_rate divides distinct
            // selling cards by distinct gifted cards, so 3 of 8 gives 0.3750, and it is 0 when no
            // card was gifted.
            const string sqlFormat = @"
select 
a.plan_no, a.plan_name, a.send_type , count(distinct g.card_id) as gift_cnt, count(distinct b.card_id) as sale_cnt, 
isnull(sum(b.sale_money * (case when b.sell_way = 'B' then -1 else 1 end)),0) as sale_amount,
ct.cert_code, (case ct.cert_type when '0' then '代金券'  else (case ct.cert_type when '1' then '领用券' else '折扣券' end) end) as cert_typename, ct.cert_amt as send_amt, 
(case when count(distinct g.card_id) != 0 then convert(numeric(14,4), (count(distinct b.card_id)*1.0000)/ (count(distinct g.card_id)*1.0000)) else 0 end) as gift_rate 
from t_vip_mk_plan_master as a 
left join t_rm_gift_certificate as g on g.plan_no = a.plan_no 
left join t_rm_giftcert_baseinfo as ct on ct.cert_code = g.cert_code 
left join t_rm_vip_info as c on c.card_id = g.card_id 
left join t_rm_saleman as s on s.sale_id = c.sale_id 
left join t_bd_branch_info as bd on bd.branch_no = c.branch_no 
left join ( 
	select a.sale_money,a.sell_way,a.flow_no,g1.giftcert_no,g1.card_id   
	from (
		select giftcert_no,flow_no,card_id,a.plan_no,g.status      
		from t_vip_mk_plan_master as a 
			inner join t_rm_gift_certificate as g on g.plan_no = a.plan_no 
		where a.approve_flag = '1' 
            and a.send_type like '_1__'
            and g.status = '3' {0} 
	) as g1 
	inner join t_rm_saleflow as a on g1.flow_no = a.flow_no 
	inner join  t_bd_item_info as d on d.item_no = a.item_no 
	where 1=1 {2}	
) as b on b.giftcert_no = g.giftcert_no and b.card_id = g.card_id 
where a.approve_flag = '1' 
and  a.send_type like '_1__'
{0} {1} 
group by a.plan_no, a.plan_name, a.send_type, ct.cert_code, ct.cert_type, ct.cert_amt 
							";

            // whereSb fills {0}, whereVipSb fills {1} and whereItemSb fills {2}. An empty builder
            // formats as an empty string, which leaves that clause unfiltered.
            StringBuilder whereSb = new StringBuilder();//与促销计划优惠券相关
            StringBuilder whereVipSb = new StringBuilder();//与会员关联的
            StringBuilder whereItemSb = new StringBuilder();//设计销售表
            #region 条件处理
            // A key counts only when it is present and not blank. GetParams uses the same test, so
            // the SQL never names a parameter that is not supplied.
            if (conditions.ContainsKey("beginDate") &&
                    !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                whereSb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                whereSb.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("plan_no") &&
                !string.IsNullOrWhiteSpace(conditions["plan_no"].ToObject<string>()))
            {
                // This is a prefix match: GetParams trims the value and appends %, so " P01 "
                // matches plan numbers starting with P01.
                whereSb.Append(" AND a.plan_no LIKE @plan_no");
            }
            if (conditions.ContainsKey("plan_name") &&
                !string.IsNullOrWhiteSpace(conditions["plan_name"].ToObject<string>()))
            {
                whereSb.Append(" AND a.plan_name LIKE @plan_name");
            }
            // Limits the report to members of one salesperson. {1} applies only to the outer
            // query, so sales are still matched to coupons by giftcert_no and card_id alone.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                whereVipSb.Append(" and( c.sale_id = @sale_id ) ");
            }

            // The granted-branch text is placed directly inside IN(...) below, so it must already
            // be a valid SQL value list.
            string branchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            // Operator "1001" gets no branch restriction. For other operators, branch "0000"
            // without area login also adds none.
            if (currentOperId != "1001")
            {
                // With area login on branch "0000", an empty grant list adds no filter. In the
                // branch case below, an empty list blocks every row instead.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        whereSb.Append(" AND left(a.branch_flag,4) IN(" + branchNoStr + ")");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        // For a header branch, a subquery compares the grant string with
                        // branch_header and branch_no, taking the branches it heads plus the
                        // matching trade_type '1' branch. Other branches match their granted list
                        // directly. Only the first four characters of branch_flag are compared.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereSb.Append(" AND left(a.branch_flag,4) IN( "
                                + "select branch_no from t_bd_branch_info where branch_header = " + branchNoStr
                                + " or (trade_type = '1' and branch_no =" + branchNoStr + ") )");
                        }
                        else
                        {
                            whereSb.Append(" AND left(a.branch_flag,4) IN(" + branchNoStr + ")");
                        }
                    }
                    else
                    {
                        // A branch login with no granted branches adds an always-false clause, so
                        // the report returns no rows.
                        whereSb.Append(" AND 1=2");
                    }
                }
            }

            #region 数据权限
            DataRightType dateAuthorization;
            string grantData;
            bool isUsePriceDataAuthorization = UsePriceDataAuthorization();//是否启用成本价、零售价数据权限
            bool isGrant = CheckDataGrant(currentOperId, out dateAuthorization, out grantData);
            // Item data rights apply only when price data authorization is on. Otherwise
            // whereItemSb stays empty and every sold item counts.
            if (isUsePriceDataAuthorization)
            {
                if (isGrant)
                {
                    if (dateAuthorization == DataRightType.ClassBrand)
                    {
                        // When the setting brand_one_level_6bit is "1", the full brand code must
                        // be in the grant list. Any other value, including the default "0",
                        // matches on the brand's first two or first one characters.
                        string mark = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (mark == "1")//1-6位
                        {
                            whereItemSb.AppendFormat(" AND (d.item_brand IN({0})) ", grantData);
                        }
                        else
                        {
                            whereItemSb.AppendFormat(" AND (left(d.item_brand,2) IN({0}) OR  left(d.item_brand,1) IN({0})) ", grantData);
                        }
                    }
                    else if (dateAuthorization == DataRightType.Clsno)
                    {
                        // Category rights match the first two or first one characters of
                        // item_clsno. Any other right type adds no item filter.
                        whereItemSb.AppendFormat(" AND (left(d.item_clsno,2) IN({0}) OR left(d.item_clsno,1) IN({0})) ", grantData);
                    }
                }
                else
                {
                    // Without a grant, the sales subquery returns nothing. Plans still list their
                    // gift counts but show zero sales, a zero amount and a zero rate.
                    whereItemSb.Append(" AND 1=2");
                }
            }
            #endregion
            #endregion

            // string.Format calls ToString on each builder. The template holds no other braces, so
            // only these three slots are replaced.
            string sqlString = string.Format(sqlFormat, whereSb, whereVipSb, whereItemSb);
            return sqlString;
        }


        /// <summary>
        /// Builds the parameters for the fragments that GetSqlString added, using the same key
        /// tests. When time is given, it caps the end of a range that reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            #region 处理条件参数
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                // If the value converts to null, the year-1900 floor is used, so the >= test
                // passes for every plan.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginTime));

            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // If the value converts to null, the year-9999 ceiling is used instead.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later is replaced by time when one is supplied. An
                    // earlier date, or a call without time, becomes that day at 23:59:59, so a
                    // date-only end includes the whole day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("plan_no") &&
                !string.IsNullOrWhiteSpace(conditions["plan_no"].ToObject<string>()))
            {
                // The value is trimmed and suffixed with % to give the prefix match that the LIKE
                // in GetSqlString expects.
                parameters.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_name") &&
                !string.IsNullOrWhiteSpace(conditions["plan_name"].ToObject<string>()))
            {
                parameters.Add(new SqlParameter("@plan_name", conditions["plan_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id becomes an empty string, so c.sale_id = @sale_id then matches
                // only members whose sale_id is empty.
                string saleId = conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : "";
                parameters.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }
            return parameters;
            #endregion
        }

        #endregion
    }

}
