/*
 * Produces total net sales per branch area over a date range from the daily summary table.
 * GetSqlString fills the query's {0} slot with an optional area prefix filter, a branch-scope
 * filter chosen from operator, login branch and area-login flag, and a brand or class data-right
 * filter. GetParams binds the date range and, under the same test, @branch_area. GetSumSqlString
 * returns the grand-total expression and GetDefaultSort returns the default ordering column.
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
    public class RptAreaSaleQuerySumAppService: BaseReportAppService<RptAreaSaleQuerySumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,string currentBranchNo, string currentBranchTradeType , bool isAreaLogin, string currentAreaNo)
        {
            // Each area gets one row of so_amt + pos_amt − pos_ret_amt, with nulls counted as 0;
            // daily rows of 200, 0, 20 and 50, 30, 0 give 260. Because the WHERE clause tests A,
            // areas with no sales in the range drop out, and rows whose three amounts are all zero
            // are skipped.
            string sql = @"SELECT D.branch_clsno as branch_clsno,D.branch_clsname as branch_clsname,
                             sum(isnull(A.so_amt,0) +  isnull(A.pos_amt,0) -  isnull(A.pos_ret_amt ,0))  as so_amt
                        FROM t_bd_branch_area D
                             left join t_bd_branch_info C on C.branch_clsno=D.branch_clsno
                             left join t_da_jxc_daysum A on left(A.branch_no,4) = C.branch_no
                             left join t_bd_item_info B on B.item_no=A.item_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                               {0}
                              and (isnull(A.pos_ret_amt,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0)
                        GROUP BY D.branch_clsno,D.branch_clsname";

            //构建Sql语句: 日期字符串和交易对象条件是必要的(先确定必要条件的参数，否则后续拼接@item_brand不行{0})
            StringBuilder builder = new StringBuilder();
            //1.前端入参处理
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrWhiteSpace(conditions["branch_area"].ToObject<string>()))
            {
                // IsNullOrWhiteSpace gives the same outcome as a trimmed-empty test, and a null
                // value is skipped rather than trimmed.
                builder.Append(@" AND D.branch_clsno like @branch_area ");
            }

            // 在已经传递 beginDate endDate 的情况下进行权限控制
            var branchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // branchList is spliced into the SQL as raw text. Operator "1001" gets no branch
            // filter. A login branch other than "0000" sees itself or, as a header, its branches.
            // "0000" with area login sees branchList minus trade_type '1' branches. "0000" without
            // area login excludes branches whose header is not "0000" or whose trade_type is '1'.
            // For other operators an empty branchList adds 1=2.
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
                            // A header branch is widened to every branch whose branch_header
                            // equals branchList, and to itself only when its trade_type is '1'.
                            builder.Append($" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {branchList} or (trade_type = '1' and branch_no ={branchList}) )");
                        }
                        else
                        {
                            builder.Append($" AND left(a.branch_no,4)={branchList}");
                        }
                    }
                    else
                        builder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//如果是总部、 分部帐号并且是区间登录时
                {
                    // Here branchList sits inside IN(...), so it may hold several values.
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
            // The grant is looked up even when price authorization is off; its result is used only
            // inside the usePrice branch.
            var isCheckDataGrant = CheckDataGrant(currentOperId, out rightType, out rightValue);
            if (usePrice)
            {
                if (isCheckDataGrant)
                {
                    if (rightType == DataRightType.Top2BrandNo)
                    {
                        var brandNoType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // Only "1" uses the exact brand match. Otherwise rightValue, inserted
                        // verbatim, is tested against the first one and the first two characters
                        // of the brand.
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
                    // When price authorization is on and no grant is found, no rows are returned.
                    builder.Append(" AND 1=2");
                }
            }
            //3.根据开启的条件参数查询一次
            sql = string.Format(sql, builder);
            // The filters have already replaced {0} here.
            return sql;
        }

        protected override string GetSumSqlString()
        {
            // The alias matches the row column so_amt.
            return "SUM(so_amt) AS so_amt";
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

            // An absent or blank date keeps these wide defaults, so both parameters are always
            // bound.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                    beginDate = date.Value;
            }
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !String.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                // An end date of today or later, with a time given, ends at that time. Otherwise
                // the end is 23:59:59 of the chosen day.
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
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrWhiteSpace(conditions["branch_area"].ToObject<string>()))
            {
                // The value is trimmed before % is appended, so ' 04 ' matches codes starting with
                // 04.
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }
    }
}
