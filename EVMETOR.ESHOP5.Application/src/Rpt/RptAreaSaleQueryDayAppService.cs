/*
 * Produces a per-area, per-day sales report. Each row holds an area, a day, that day's net sales
 * from the daily summary table and the RMB cash taken by the area's branches that day.
 * GetSqlString fills the {0} slot inside the sales subquery with an optional area prefix filter, a
 * branch-scope filter chosen from operator, login branch and area-login flag, and a brand or class
 * data-right filter. GetParams binds the date range and, under the same test, @branch_area.
 * GetSumSqlString totals both amounts.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptAreaSaleQueryDayAppService : BaseReportAppService<RptAreaSaleQueryDayDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType , bool isAreaLogin, string currentAreaNo)
        {
            // Subquery a sums net sales per area and day, joining only branches whose numbers have
            // four characters. Subquery T sums RMB payment amounts times coin_rate per area and
            // day. In T, sell_way 'A' counts unless the memo matches either excluded pattern, 'B'
            // counts unless it matches the refund pattern, 'D' always counts, and other values add
            // 0. T sees only dates and pay_way, not the {0} filters; with a T value of 150,
            // rmb_amt is 150, and with no T row it is 0.
            string sql = @"select a.branch_clsno,a.branch_clsname,a.oper_date,a.so_amt,sum(isnull(T.sale_cash_RMB,0)) as rmb_amt
                            from 
                            (
	                            SELECT D.branch_clsno as branch_clsno,D.branch_clsname as branch_clsname,
		                             convert(char(10),A.oper_date,120) as oper_date
		                             ,sum(isnull(A.so_amt,0) +  isnull(A.pos_amt,0) -  isnull(A.pos_ret_amt ,0))  as so_amt
	                            FROM t_bd_branch_area D
		                             left join t_bd_branch_info C on C.branch_clsno=D.branch_clsno AND LEN(c.branch_no)=4
		                             left join t_da_jxc_daysum A on left(A.branch_no,4) = C.branch_no
		                             left join t_bd_item_info B on B.item_no=A.item_no
	   
	                            WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
	                                {0}
		                              and (isnull(A.pos_ret_amt,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0)
	                            GROUP BY D.branch_clsno,D.branch_clsname,convert(char(10),a.oper_date,120)
                            )a 
                            left join
                            (
                                select h.branch_clsno,convert(char(10),f.oper_date,120) as oper_date,
                                --sale_cash_RMB =  sum((case when f.pay_way='RMB' and f.sell_way='A' and isnull(f.memo,'') <> '订金' and isnull(f.memo,'') <> '#挂账回款' then isnull(pay_amount,0)
                                --             when f.pay_way='RMB' and ((f.sell_way='B'  and isnull(f.memo,'') <> '退订金') or f.sell_way='D') then isnull(pay_amount,0) else 0  end ) * coin_rate)

                                sale_cash_RMB =  sum((case when f.pay_way='RMB' and f.sell_way='A' and isnull(f.memo,'') not like '%订金%' and isnull(f.memo,'') not like  '%#挂账回款%' then isnull(pay_amount,0)
                                               when f.pay_way='RMB' and ((f.sell_way='B'  and isnull(f.memo,'') not like '%退订金%') or f.sell_way='D') then isnull(pay_amount,0) else 0  end ) * coin_rate)

                                from t_rm_payflow f,
                                      t_bd_branch_info h 	
                                where f.branch_no = h.branch_no
                                and (CONVERT(varchar(10),f.oper_date,20) between @beginDate and @endDate )  
                                and f.pay_way='RMB'
                                group by h.branch_clsno,convert(char(10),f.oper_date,120)
                            ) as T on T.branch_clsno=a.branch_clsno and T.oper_date=convert(char(10),a.oper_date,120)
                            group by a.branch_clsno,a.branch_clsname,a.oper_date,a.so_amt ";

            //构建Sql语句: 日期字符串和交易对象条件是必要的(先确定必要条件的参数，否则后续拼接@item_brand不行{0})
            StringBuilder builder = new StringBuilder();
            //1.前端入参处理
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                // The % for this prefix match is added by GetParams, which must use the same
                // presence test so the parameter is bound exactly when this clause exists.
                builder.Append(@" AND D.branch_clsno like @branch_area ");
            }

            // 在已经传递 beginDate endDate 的情况下进行权限控制
            var branchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // branchList is inserted as raw SQL text. Operator "1001" skips branch filtering
            // entirely. A login branch other than "0000" is limited to itself or, as a header, to
            // its branches. "0000" with area login keeps branchList minus trade_type '1' branches.
            // "0000" without area login excludes branches with a non-"0000" header or trade_type
            // '1', and checks branchList only for emptiness. For other operators an empty
            // branchList gives 1=2.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // 当前登录用户不是超级管理员，并且是总部账号登录的话，能看总部以及其下面的所有门店（包括非直属）
                    if (!String.IsNullOrEmpty(branchList))
                    {
                        // 如果对应的网点存在下属网店，则需要追查其下属的网店
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees the branches listed under it by branch_header,
                            // plus its own rows only when its trade_type is '1'.
                            builder.Append($" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {branchList} or (trade_type = '1' and branch_no ={branchList}) )");
                        }
                        else
                        {
                            // A non-header branch sees only rows whose first four characters equal
                            // branchList, so branchList must be a single SQL value here.
                            builder.Append($" AND left(a.branch_no,4)={branchList}");
                        }
                    }
                    else
                        builder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//如果是总部、 分部帐号并且是区间登录时
                {
                    if (!String.IsNullOrEmpty(branchList))
                    {
                        //利润统计，按照网点汇总。
                        builder.Append($" AND left(a.branch_no,4) IN({branchList})");
                        //不把日清店的数据算进去
                        builder.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        builder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    //分部，如果该分部没有负责任何区域，那么就不展示任何数据info
                    if (!String.IsNullOrEmpty(branchList))
                        builder.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    else
                        builder.Append(" AND 1=2");
                }
            }
            //20151010-增加按品牌授权
            // 1. 启用价格授权情况下
            // 2. 未登录超级用户情况下
            DataRightType rightType;
            string rightValue;
            var usePrice = UsePriceDataAuthorization();
            // This is called whatever the price setting is, but its outputs matter only when
            // usePrice is true.
            var isCheckDataGrant = CheckDataGrant(currentOperId, out rightType, out rightValue);
            if (usePrice)
            {
                if (isCheckDataGrant)
                {
                    if (rightType == DataRightType.Top2BrandNo)
                    {
                        var brandNoType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // Only "1" picks the exact brand match. rightValue is inserted verbatim
                        // into IN(...), so with '1','01' the brand 1203 passes on its first
                        // character and 0105 on its first two.
                        if (brandNoType == "1")
                        {
                            // 如果使用6位编码，品牌编码只能看第1、2层，不能看第3层，
                            // 不启用价格权限的时候的效果逻辑吻合
                            builder.AppendFormat(@" AND (B.item_brand IN({0})) ", rightValue);
                        }
                        else
                        {
                            builder.AppendFormat(@" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", rightValue);
                        }
                    }
                    else if (rightType == DataRightType.Top2ClassNo)
                    {
                        builder.AppendFormat(@" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", rightValue);
                    }
                }
                else
                {
                    // When price authorization is on and no grant is found, the report is emptied.
                    builder.Append(" AND 1=2");
                }
            }
            //3.根据开启的条件参数查询一次
            sql = string.Format(sql, builder);
            // The filters now sit inside subquery a, where the {0} slot was.
            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Both totals carry the names of their row columns, so they map onto rmb_amt and
            // so_amt.
            return "SUM(rmb_amt) as rmb_amt,SUM(so_amt) AS so_amt";
        }
        protected override string GetDefaultSort()
        {
            return "branch_clsno";
        }

        /// <summary>
        /// 根据参数确定Sql参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // An absent or blank date keeps these wide defaults, so both range parameters are
            // always bound.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                    beginDate = date.Value;
            }
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                // An end date of today or later, with a time given, stops at that time. An earlier
                // end date runs to 23:59:59 of that day, so the whole day is included.
                if (date.HasValue)
                {
                    //增加今日的数据显示
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endDate = time.Value;
                    else
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            parameters.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                // The value is trimmed before % is appended, so ' 03 ' becomes '03%'.
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }
    }
}
