/*
 * Builds the SQL and parameters for a member sales ranking, giving quantity and money totals for
 * each pair of selling branch and card type. GetSqlString joins sale lines, items, member cards
 * and the card's home branch through WHERE predicates on a comma-separated FROM. It then adds the
 * optional request filters, the operator's branch or area scope and the brand or category data
 * rights, all into that single WHERE. GetParams supplies a named parameter for each optional @
 * clause under the same guards, so the two methods must be edited together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员销售排行(按门店)
    /// </summary>
    public partial class RptVipSaleRankBranchAppService : BaseReportAppService<RptVipSaleRankBranchDTO>
    {
        #region GetSqlString
        /// <summary>
        /// The template has one slot, {0}, before GROUP BY. Because the join predicates are always
        /// appended, the filter is never empty and always starts ' WHERE 1=1 AND a.item_no =
        /// b.item_no'.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // sale_qty subtracts 'B' lines and counts every other line, 'C' included, while
            // sale_money subtracts 'B' and adds 0 for 'C'. For example, qty 5 and money 50 on a
            // plain line, qty 2 and money 20 on a 'B' line, and qty 1 and money 10 on a 'C' line
            // give sale_qty 4 and sale_money 30.
            var sql = @"
SELECT  a.branch_no ,
        dbo.fn_get_branch_name(a.branch_no) AS branch_name ,
        d.card_type ,
        dbo.fn_get_card_type_name(d.card_type) type_name ,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
FROM    t_rm_saleflow a ,
        t_bd_item_info b ,
        t_rm_vip_info d ,
		t_bd_branch_info as bd   
{0}
GROUP BY a.branch_no,d.card_type";
            var filterSql = new StringBuilder();
            // These three predicates are the joins for the comma-separated FROM; dropping any one
            // pairs every row with every row of that table and inflates the sums.
            filterSql.Append(" AND a.item_no = b.item_no");//1st
            filterSql.Append(" AND a.card_id = d.card_id");//2
            filterSql.Append(" AND d.branch_no = bd.branch_no ");
            // Each optional filter is added only when its key exists and its trimmed value is
            // non-empty, matching the guard GetParams uses for the same parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND a.oper_date >= @beginDate ");//3
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND a.oper_date <= @endDate ");//4
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND d.card_id LIKE @card_id");//5
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND d.card_no LIKE @card_no");//6
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND d.card_type LIKE @card_type");//7
            }
            // branch_no limits the selling branch, which is also a grouping column, so matching is
            // by prefix and several branches can appear.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND a.branch_no LIKE @branch_no");//8
            }            
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND b.item_clsno LIKE @item_clsno");//12
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND b.item_brand LIKE @item_brand");//13
            }

            
                        // The same scope rules as the member total report apply here, against card
                        // alias d; with operator '1001' no scope clause is added.
                        if (currentOperId != "1001")
                        {
                            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                            {
                                filterSql.Append(" and( d.sale_id = @sale_id ) ");
                            }
                            else
                            {
                                // A non-empty card type list goes inside 'card_type in (...)'
                                // verbatim and takes priority over the branch rules.
                                string VipAreaActvie = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                                if (currentBranchNo == "0000" && isAreaLogin != false)
                                {
                                    if (!string.IsNullOrEmpty(VipAreaActvie))
                                    {
                                        filterSql.Append(" and d.card_type in (" + VipAreaActvie + ") ");
                                    }
                                    else if (!string.IsNullOrEmpty(grantBranch))
                                    {
                                        filterSql.Append(" AND left(d.branch_no,4) IN(" + grantBranch + ")");
                                    }
                                    else
                                    {
                                        // With area login at branch '0000' and neither a card type
                                        // list nor grantBranch, no rows are returned.
                                        filterSql.Append(" AND 1=2");
                                    }
                                }
                                else if (currentBranchNo != "0000")
                                {
                                    if (!string.IsNullOrEmpty(VipAreaActvie))//如果启用按区域查询会员则使用此条件,不使用branch_no方式
                                    {
                                        filterSql.Append(" and d.card_type in (" + VipAreaActvie + ") ");
                                    }
                                    else if (currentBranchTradeType == "1")
                                    {
                                        // IsVipOnly is indexed directly, so it must be present
                                        // here. Unlike the member total report, the card's home
                                        // branch is compared by its first four characters against
                                        // the subquery on grantBranch.
                                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")    //IsVipOnly 为0  查询查询总部下属门店会员+登陆门店会员的销售		
                                            filterSql.Append(" AND ( bd.isviponly='0' or left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                        else  //IsVipOnly 为1、2     查询总部下属门店会员的销售
                                            filterSql.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");

                                    }
                                    else
                                    {
                                        // For other trade types, '0' keeps cards whose home branch
                                        // has isviponly '0'. Otherwise the home branch must have
                                        // isviponly '1' and be in grantBranch.
                                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0") //IsVipOnly 为0 查询门店会员的销售
                                            filterSql.Append(" AND bd.isviponly='0'");
                                        else //IsVipOnly 为1、2     查询本门店会员的销售
                                        {
                                            filterSql.Append(" AND bd.isviponly='1'");
                                            filterSql.Append(" AND d.branch_no IN(" + grantBranch + ")");
                                        }
                                    }
                                }
                            }

                            // Runs for every scoped login except branch '0000' without area login,
                            // and also when sale_flag is set. It restricts the selling branch by
                            // its first four characters.
                            if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                            {

                                if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")//只能查看本门店会员信息时使用
                                {
                                    if (!string.IsNullOrEmpty(grantBranch))
                                    {
                                        // A branch-header login allows the branches found by the
                                        // subquery; another login uses grantBranch as the list
                                        // directly.
                                        if (IsBranchHeader(currentBranchNo))//如果是总部登录
                                            filterSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                        else//门店登录
                                            filterSql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                                    }
                                    else filterSql.Append(" AND 1=2");
                                }
                            }
                        }


            //查询品牌分类的权限控制
            DataRightType typeNo = new DataRightType();
            string operRight = null;
            bool display = UsePriceDataAuthorization();
            // When data authorization is on, an operator without a grant gets ' AND 1=2'. With a
            // grant, operRight is inserted verbatim in IN(...) for brand or category prefixes.
            bool hasDataGrant = CheckDataGrant(currentOperId, out typeNo, out operRight);
            if (display)
            {
                if (hasDataGrant)
                {
                    if (typeNo == DataRightType.Brand)
                    {
                        // A setting of '1' matches whole brand codes. Otherwise the one- or
                        // two-character brand prefix must be in operRight.
                        string brandlength = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandlength == "1")
                            filterSql.AppendFormat(" AND (b.item_brand IN({0})) ", operRight);
                        else
                            filterSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", operRight);
                    }
                    else if (typeNo == DataRightType.Category)
                    {
                        // Category matching uses the first one or two characters of item_clsno, so
                        // class '0307' passes with '03' or '0'.
                        filterSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", operRight);
                    }
                }
                else
                {
                    filterSql.Append(" AND 1=2");
                }
            }

            string filter = filterSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", filterSql.ToString()) : "";
            // The template has only {0}; any literal brace added to it must be doubled for
            // string.Format.
            var resultSql = string.Format(sql, filter);
            return resultSql;
        }
        #endregion
        #region GetSumSqlString
        #endregion
        #region GetParams
        /// <summary>
        /// Produces the named parameters for the clauses GetSqlString can emit, under identical
        /// guards; time only caps an endDate of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var resultParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var queryDate = conditions["beginDate"].ToObject<DateTime?>();
                var resultDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (queryDate != null)
                {
                    resultDate = (DateTime)queryDate;
                }
                resultParams.Add(new SqlParameter("@beginDate", resultDate));//2
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var queryDate = conditions["endDate"].ToObject<DateTime?>();
                var resultDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (queryDate != null)
                {
                    // An endDate on or after today's server date uses time when given. Any other
                    // day is extended by 23:59:59, so midnight becomes that day's last second. A
                    // null conversion keeps the far-future default.
                    if (DateTime.Compare(queryDate.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {
                        //服务器时间计算出来的时间为最大的时间
                        resultDate = (DateTime)time;
                    }
                    else
                    {
                        resultDate = queryDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                resultParams.Add(new SqlParameter("@endDate", resultDate));//3
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Text filters are trimmed and given a trailing '%' for the prefix LIKE clauses,
                // so '01' matches '0101'.
                resultParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));//4
            }            
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));//5
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));//6
            }                            
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));//8
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));//9
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));//10
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing or null sale_id becomes '', so the salesperson clause then keeps only
                // cards whose sale_id is empty.
                var saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                resultParams.Add(new SqlParameter("@sale_id", saleId));
            }
            return resultParams;
        }
        #endregion
        #region 默认排序
        #endregion
    }
}
