/*
 * Builds the SQL text and parameter list for a report that totals each member card's sales, one
 * row per card, with name and phone columns passed through dbo.fn_getName_Tel_Show. GetSqlString
 * collects two filter strings from the request conditions and the operator's scope. One goes
 * inside the inner grouped query, before aggregation. The other bounds the aggregated total in the
 * outer query. GetParams walks the same conditions under the same guards, so each @name placed in
 * the SQL gets a matching SqlParameter, and the two methods must be changed together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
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
    /// 会员消费汇总查询/列表
    /// </summary>
    public partial class RptVipSaleQueryVipSumAppService : BaseReportAppService<RptVipSaleQueryVipSumDTO>
    {
        /// <summary>
        /// Sets _sysVipSet, which GetSqlString dereferences in the scope branch to get the
        /// area-managed card type list, so it must exist before any SQL is built.
        /// </summary>
        public RptVipSaleQueryVipSumAppService()
        {
            _sysVipSet = new VipSettingService();//会员赠送规则service
        }
        #region GetSqlString
        /// <summary>
        /// Returns the final SQL by formatting the template with two WHERE strings. {0} takes
        /// conditions on sale lines, cards, items and branches before GROUP BY, and {1} takes
        /// min/max bounds on the grouped total. Each string becomes ' WHERE 1=1 ...' only when
        /// something was appended, so every appended clause must begin with AND.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query sums sale_money per card: sell_way 'C' adds 0, 'B' subtracts and any
            // other value adds. For example, lines of 100, 30 with 'B' and 20 with 'C' total 70.
            // Inner joins drop sale lines lacking a card, an item or the card's home branch row,
            // while the salesperson join is left, so a card without one still appears with a null
            // sale_name.
            var sql = @"
SELECT card_type ,
        type_name ,
        sale_money ,
        card_id ,
        card_no ,
        dbo.fn_getName_Tel_Show('0',vip_name) as vip_name ,
        birthday ,
        vip_add ,
        dbo.fn_getName_Tel_Show('1',vip_tel) as vip_tel,
        dbo.fn_getName_Tel_Show('1',mobile ) as mobile,
        oper_name,
        sale_name,
        branch_name
 FROM   ( SELECT    c.card_type ,
                    type_name = dbo.fn_get_card_type_name(c.card_type) ,
                    SUM(( CASE a.sell_way  WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END )) AS sale_money ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.birthday ,
                    c.vip_add ,
                    c.vip_tel ,
                    c.mobile ,
                    dbo.fn_get_oper_name(c.oper_id) AS oper_name,
                    d.sale_name,
                    dbo.fn_get_branch_name(c.branch_no) AS branch_name
          FROM      t_rm_saleflow a
                    --,t_rm_vip_info c ,
                    --t_bd_item_info b,
                    --t_rm_saleman d
                    join t_rm_vip_info c  on c.card_id = a.card_id
                    join t_bd_item_info b on b.item_no = a.item_no
					join t_bd_branch_info bd on bd.branch_no = c.branch_no 
                    left join t_rm_saleman d on d.sale_id = c.sale_id
                    {0}
          GROUP BY  c.card_type ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.birthday ,
                    c.vip_add ,
                    c.vip_tel ,
                    c.mobile ,
                    c.oper_id,
                    d.sale_name,
                    c.branch_no
        ) aa
{1}";
            // filterSql feeds the inner WHERE, which uses aliases a, b, c, d and bd; filterSumSql
            // feeds the outer WHERE, which can only see the derived table aa.
            var filterSql = new StringBuilder();
            var filterSumSql = new StringBuilder();
            // Each optional filter is added only when the key exists and its trimmed string is
            // non-empty; GetParams repeats these exact guards, which keeps every @name here paired
            // with a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND a.oper_date >= @beginDate ");//2nd
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND a.oper_date <= @endDate ");//3rd
            }
            // LIKE becomes a prefix match because GetParams appends '%' to the trimmed value, so
            // card_id '88' matches '8801'.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND c.card_id LIKE @card_id");//4
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND c.card_no LIKE @card_no");//6
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND c.card_type LIKE @card_type");//7
            }
            // branch_no limits the branch where the sale happened (a), while vipbranch_no below
            // limits the card's home branch (c).
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND a.branch_no LIKE @branch_no");//8
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND c.branch_no LIKE @vipbranch_no");//4
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND a.item_no LIKE @item_no");//11
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND b.item_clsno LIKE @item_clsno");//12
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND b.item_brand LIKE @item_brand");//13
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND a.oper_id LIKE @oper_id");//14
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND (a.sale_man LIKE @sale_man)");//14
            }
            // Min and max go into filterSumSql, so they bound each card's summed total rather than
            // single sale lines. Only the exact string '0' counts as no bound, so '0.00' still
            // adds a bound of zero.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                filterSumSql.Append(" AND aa.sale_money >=@min_money");//15
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                filterSumSql.Append(" AND aa.sale_money <=@max_money");//16
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                filterSql.Append(" AND c.mobile LIKE @mobile");//17                                         
            }

            // Scope rules are added for any operator id other than '1001'; with '1001' none of the
            // clauses in this block are added.
            if (currentOperId != "1001")
            {
                // grantBranch is inserted verbatim into IN lists and subqueries below; where it is
                // empty and such a clause is chosen, ' AND 1=2' is used instead and the report
                // returns no rows.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, the card's salesperson alone decides which cards are kept
                // and the area and branch card rules are skipped; the sale-branch restriction
                // further down still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    filterSql.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is inserted verbatim inside 'card_type in (...)' and
                    // takes priority over the branch-based rules in both login cases below.
                    string VipAreaActvie = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch '0000' with area login, the fallback order is card types, then
                    // the card's home branch by its first four characters, then no rows.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(VipAreaActvie))
                        {
                            filterSql.Append(" and c.card_type in (" + VipAreaActvie + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranch))
                        {
                            filterSql.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            filterSql.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(VipAreaActvie))//如果启用按区域查询会员则使用此条件,不使用branch_no方式
                        {
                            filterSql.Append(" and c.card_type in (" + VipAreaActvie + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // These branches index conditions["IsVipOnly"] directly, so the key
                            // must be present when a branch other than '0000' reaches them. '0'
                            // keeps cards whose home branch has isviponly '0' or whose home branch
                            // is found by the subquery on grantBranch. Any other value keeps only
                            // the subquery's branches.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")  //IsVipOnly 为0  查询查询总部下属门店会员+登陆门店会员的销售						
                                filterSql.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                            else   //IsVipOnly 为1、2     查询总部下属门店会员的销售
                                filterSql.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");

                        }
                        else
                        {
                            // For other trade types, '0' keeps cards whose home branch has
                            // isviponly '0'. Otherwise the home branch must have isviponly '1' and
                            // also be in grantBranch.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0") //IsVipOnly 为0 查询门店会员的销售
                                filterSql.Append(" AND bd.isviponly='0'");
                            else //IsVipOnly 为1、2     查询本门店会员的销售
                            {
                                filterSql.Append(" AND bd.isviponly='1'");
                                filterSql.Append(" AND c.branch_no IN(" + grantBranch + ")");
                            }
                        }
                    }

                }

                // This restriction runs for every scoped login except branch '0000' without area
                // login, including when sale_flag is set. It limits the branch where the sale was
                // made, compared by its first four characters.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {

                    // Applied when the vip_otherbranch_qty setting reads '0' or IsVipOnly is '1';
                    // IsVipOnly is indexed directly here as well, so it must be present.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")//只能查看本门店会员信息时使用
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // A branch-header login allows the sale branches the subquery finds
                            // for grantBranch; any other login uses grantBranch itself as the
                            // list.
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
            // When UsePriceDataAuthorization returns false, no item restriction is added. When it
            // returns true, an operator without a grant gets ' AND 1=2' and an empty report. An
            // operator with a grant is limited by brand or category, with operRight inserted
            // verbatim inside IN(...).
            bool display = UsePriceDataAuthorization();
            bool hasDataGrant = CheckDataGrant(currentOperId, out typeNo, out operRight);
            if (display)
            {
                if (hasDataGrant)
                {
                    if (typeNo == DataRightType.Brand)
                    {
                        // A setting of '1' matches the whole brand code. Otherwise the first two
                        // or the first one characters of item_brand must be in the list, so brand
                        // '0305' passes when the list holds '03' or '0'.
                        string brandlength = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandlength == "1")
                            filterSql.AppendFormat(" AND (b.item_brand IN({0})) ", operRight);
                        else
                            filterSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", operRight);
                    }
                    else if (typeNo == DataRightType.Category)
                    {
                        // Categories are matched only by their one- or two-character prefix, so
                        // class '1204' passes when the list holds '12' or '1'.
                        filterSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", operRight);
                    }//约束商品类别大类为二位
                }
                else
                {
                    filterSql.Append(" AND 1=2");
                }
            }

            // An empty builder yields an empty string, leaving that slot blank so that level of
            // the query runs unfiltered.
            string filter = filterSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", filterSql.ToString()) : "";
            string filterSum = filterSumSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", filterSumSql.ToString()) : "";
            // string.Format fills {0} and {1}; any literal brace added to the template would have
            // to be doubled.
            var resultSql = string.Format(sql, filter, filterSum);
            return resultSql;
        }
        #endregion
        #region GetSumSqlString
        #endregion
        #region GetParams
        /// <summary>
        /// Builds the named parameters for the clauses GetSqlString emitted, under the same guards,
        /// so their list order does not matter. time is used only to cap an endDate of today or
        /// later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var resultParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion gives null, the fixed early default below is kept and the
                // lower bound excludes nothing later than it.
                var queryDate = conditions["beginDate"].ToObject<DateTime?>();
                var resultDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (queryDate != null)
                {
                    resultDate = (DateTime)queryDate;
                }
                resultParams.Add(new SqlParameter("@beginDate", resultDate));//3
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var queryDate = conditions["endDate"].ToObject<DateTime?>();
                var resultDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (queryDate != null)
                {
                    // An endDate of today or later, by the server's local date, is replaced by
                    // time when time is given. Any other day gets 23:59:59 added, so a day at
                    // 00:00 ends at its last second and <= includes that day's sales. The hours
                    // are added to whatever time of day the value already holds.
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
                resultParams.Add(new SqlParameter("@endDate", resultDate));//4
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Values are trimmed before the wildcard, so ' 01 ' becomes '01%'.
                resultParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));//5
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));//6
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));//7
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));//8
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));//9
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));//10
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));//11
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));//12
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));//13
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));//14
            }
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // min_money and max_money are read as decimal, under the same '0' skip that
                // decided whether GetSqlString placed them in the outer WHERE.
                resultParams.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));//15
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                resultParams.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));//16
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                resultParams.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));//17                                                                  
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // sale_id falls back to an empty string when the key is absent or null, and the
                // clause then keeps only cards whose sale_id equals ''.
                var saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                resultParams.Add(new SqlParameter("@sale_id", saleId));
            }

            return resultParams;
        }
        #endregion
        #region 默认排序
        /// <summary>
        /// Orders by the summed sale_money column, largest totals first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
        #endregion
    }
}
