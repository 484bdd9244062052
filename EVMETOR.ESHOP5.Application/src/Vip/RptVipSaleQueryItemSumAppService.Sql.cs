/*
 * Builds the SQL text and parameter list for a report that totals members' purchases per item.
 * GetSqlString builds an inner query that joins sales flow, member, item and branch rows and
 * groups them by item. It adds filters from the conditions dictionary plus branch-scope and
 * brand/class permission limits, then filters the summed money in an outer query. GetParams
 * supplies values for the @ placeholders and must stay in step with GetSqlString, so that each
 * placeholder the SQL adds has a matching parameter. GetDefaultSort gives the ordering column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员分商品汇总报表查询服务类
    /// </summary>
    public partial class RptVipSaleQueryItemSumAppService : BaseReportAppService<RptVipSaleQueryItemSumDTO>
    {
        /// <summary>
        /// 会员设置
        /// </summary>
        IVipSettingService _sysVipSet;
        /// <summary>
        /// 构造
        /// </summary>
        public RptVipSaleQueryItemSumAppService()
            : base()
        {
            // The member-setting service is used only in GetSqlString, to fetch the card-type list
            // that is spliced into the card_type IN filter.
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// 获取查询脚本
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前机构</param>
        /// <param name="currentBranchTradeType">当前机构交易类型</param>
        /// <param name="isAreaLogin">是否为区域营销总账户登录</param>
        /// <param name="currentAreaNo">区域编号</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Inner query sums per item: sale_qty subtracts rows whose sell_way is 'B', and
            // sale_money also counts 'C' rows as zero. For example, a row of 3 for 30, a 'B' row
            // of 1 for 10 and a 'C' row of 2 for 20 give sale_qty 4 and sale_money 20. {0}
            // receives the inner WHERE, with join keys and filters, and {1} receives the outer
            // WHERE on the summed money.
            string sql = @"
  SELECT item_no ,
        item_name ,
        sale_money ,
        sale_qty ,
        item_size ,
        unit_no,item_picture
 FROM   ( SELECT    b.item_no ,
                    b.item_name ,
                    b.item_size ,
                    b.unit_no ,b.item_picture,
                    sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                    sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) 
          FROM      t_rm_saleflow a ,
                    t_rm_vip_info c ,
                    t_bd_item_info b,
					t_bd_branch_info as bd 
                    {0}
          GROUP BY  b.item_no ,
                    b.item_name ,
                    item_size ,
                    unit_no,b.item_picture
        ) aa
{1}";

            // Each fragment starts with AND so that all of them can follow the WHERE 1=1 prefix
            // added at the end.
            StringBuilder sbWhere = new StringBuilder();
            // Money bounds compare the summed sale_money column, which exists only on the derived
            // table aa, so they cannot go in the inner WHERE.
            StringBuilder sbWhere2 = new StringBuilder();//销售金额条件放到外层

            #region 查询条件
            //时间条件
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A date key that is present but blank adds no bound; GetParams binds the value
                // and gives the end date a time of day.
                sbWhere.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date <= @endDate ");
            }
            // These join conditions are always appended because the FROM list is a comma join;
            // without them every flow row would pair with every member, item and branch row.
            sbWhere.Append(" AND c.card_id = a.card_id");
            sbWhere.Append(" AND b.item_no = a.item_no");
            sbWhere.Append(" AND bd.branch_no = c.branch_no");

            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Every LIKE here is a prefix match because GetParams appends % to the value; for
                // example, card_id 8800 matches 880012.
                sbWhere.Append(" AND c.card_id LIKE @card_id");
            }

            //会员卡编号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.card_no LIKE @card_no");
            }

            //会员卡类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.card_type LIKE @card_type");
            }

            //销售机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters on the selling branch of the flow row, while vipbranch_no
                // below filters on the member's own branch.
                sbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }

            //添加会员机构条件
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.branch_no LIKE @vipbranch_no");
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.item_no LIKE @item_no");
            }

            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.item_brand LIKE @item_brand");
            }

            //收银员
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_id LIKE @oper_id");
            }

            //营业员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            //限制最小消费金额
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // A min_money of "0" is treated like a missing one, so no lower bound is applied;
                // GetParams uses the same test, so the parameter exists exactly when the
                // placeholder does.
                sbWhere2.Append(" AND aa.sale_money >=@min_money");
            }

            //限制最大消费金额
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                sbWhere2.Append(" AND aa.sale_money <=@max_money");
            }

            #region 权限处理
            // Branch-scope limits apply to every operator except 1001; the brand/class limit
            // further down applies to all operators.
            if (currentOperId != "1001")
            {
                // branchs is spliced into the SQL text unchanged, both inside IN(...) lists and
                // after branch_header =, so its format decides what those clauses match.
                string branchs = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                //本部营销优先加载为本部销售的会员数据
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag set, only members whose sale_id equals the given value are
                    // kept, and the card-type and branch rules in the else branch are skipped; the
                    // selling-branch check further down still runs.
                    sbWhere.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    string cardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // At branch 0000 with an area login, the card-type list is used first, then
                    // the granted branches matched on the first four characters of the member's
                    // branch; with neither, 1=2 yields an empty report.
                    if (currentBranchNo == "0000" && isAreaLogin != false)//区域营销管理界面增加区域登录
                    {
                        //cardTypes不为空表示启用了区域营销管理
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            sbWhere.Append(" and c.card_type in (" + cardTypes + ") ");
                        }
                        else if (!string.IsNullOrEmpty(branchs))
                        {
                            sbWhere.Append(string.Format(" AND left(c.branch_no,4) IN({0})", branchs));
                        }
                        else
                        {
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        //cardTypes不为空表示启用了区域营销管理
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            sbWhere.Append(" and c.card_type in (" + cardTypes + ") ");
                        }
                        //当前机构是本部
                        else if (currentBranchTradeType == "1")
                        {
                            // With IsVipOnly "0", a member passes if their home branch has
                            // isviponly '0', is headed by branchs, or is branchs itself with
                            // trade_type 1; any other value keeps only that branch set.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//不限制会员在特定门店消费，可查本部及其下属门店的权限
                            {
                                sbWhere.Append(" AND ( bd.isviponly='0' " + " or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchs + " or (trade_type = '1' and branch_no =" + branchs + ") ) )");
                            }
                            else
                            {
                                sbWhere.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchs + " or (trade_type = '1' and branch_no =" + branchs + ") )");
                            }
                        }
                        //当前机构是门店
                        else
                        {
                            //不能突破本门店（自身及下属）权限，外加限制会员在特定门店消费的情况
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // For a store, IsVipOnly "0" keeps only members whose home branch
                                // has isviponly '0'; otherwise it keeps members of isviponly
                                // branches inside the granted list.
                                sbWhere.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                sbWhere.Append(" AND bd.isviponly='1'");
                                sbWhere.Append(string.Format(" AND c.branch_no IN({0})", branchs));
                            }
                        }
                    }
                }
                //非区域营销状态时，根据系统设置得出数据权限范围，不允许跨门店开卡的场合，显示范围仅限自己门店及下属门店产生的会员卡卡号------平台版时营销系统也需要使用参数
                if ((currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false)) && (this.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || (conditions["IsVipOnly"].ToObject<string>().Trim() == "1")))
                {
                    // Reached when the branch is not 0000 or the login is by area, and either
                    // setting vip_otherbranch_qty is "0" or IsVipOnly is "1"; it then narrows by
                    // selling branch, and no granted branches gives 1=2.
                    if (!string.IsNullOrEmpty(branchs))
                    {
                        // A header branch expands to itself plus the branches it heads, compared
                        // with the first four characters of the selling branch; otherwise branchs
                        // is used directly as the IN list.
                        if (IsBranchHeader(currentBranchNo))//总部机构，结合业务类型判断，用于兼容下面的以为专柜的总部
                        {
                            sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchs + " or (trade_type = '1' and branch_no =" + branchs + ") )");
                        }
                        else
                        {
                            sbWhere.Append(string.Format(" AND left(a.branch_no,4) IN({0})", branchs));
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }

            //商品品牌/分类权限处理
            DataRightType right = default(DataRightType);
            string strRight = null;

            // With price data authorization on, a failed grant check empties the report through
            // 1=2; with it off, no brand or class limit is added.
            bool valRight = UsePriceDataAuthorization();
            bool valCheck = CheckDataGrant(currentOperId, out right, out strRight);
            if (valRight == true)
            {
                if (valCheck == true)
                {
                    //按品牌
                    if (right == DataRightType.Brand)
                    {
                        // Setting "1" compares whole brand codes; otherwise a brand passes when
                        // its first two or first one characters are in strRight, so a granted code
                        // 12 admits brand 1234.
                        string isCodeRule = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (isCodeRule == "1")
                        {
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", strRight);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", strRight);
                        }
                    }
                    else if (right == DataRightType.ItemClass)
                    {
                        // Item classes always use the one- or two-character prefix match, whatever
                        // the brand code setting.
                        sbWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", strRight);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }

            #endregion

            #endregion

            // sbWhere always holds the join conditions, so the inner WHERE is always present; the
            // outer one is empty when no money bounds were given.
            string sqlWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string sqlWhere2 = sbWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere2.ToString()) : "";

            // Positional fill: inner conditions go into the subquery and money bounds go after the
            // alias aa.
            string sqlStr = string.Format(sql, sqlWhere, sqlWhere2);
            return sqlStr;
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameters are added under the same tests GetSqlString uses for its placeholders;
            // SQL Server rejects a query that refers to an @ variable with no matching parameter.
            List<SqlParameter> paramList = new List<SqlParameter>();

            #region 查询条件
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A beginDate that does not convert to a value falls back to the fixed early
                // constant below, so the bound still exists.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime tmpTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    tmpTime = beginDate.Value;
                }
                paramList.Add(new SqlParameter("@beginDate", tmpTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later uses the passed time, when given, so the range
                    // stops at that moment; an earlier end date is extended to 23:59:59 of that
                    // day so the whole day counts, and a null value keeps the far-future constant.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", endTime));
            }

            //销售机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the matching LIKE in GetSqlString into a prefix match.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //添加会员机构条件
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            //收银员
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            //营业员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            //会员编号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            //会员卡类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            //本部销售的会员
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // sale_id is added whenever sale_flag is true and falls back to an empty string
                // when absent; the SQL refers to it only for operators other than 1001.
                paramList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }

            //限制最小消费金额
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // The amount is bound as a decimal so that it compares numerically with the summed
                // sale_money in the outer query.
                paramList.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }

            //限制最大消费金额
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                paramList.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            #endregion

            return paramList;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns>默认排序字段</returns>
        protected override string GetDefaultSort()
        {
            // Sorts by the summed sale_money of the outer query, largest first.
            return "sale_money desc";
        }
    }

}
