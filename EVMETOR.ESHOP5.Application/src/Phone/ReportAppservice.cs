/*
 * Builds the SQL text and parameter lists behind two phone reports: salesperson sales with a
 * deduction ratio, and sales totals per item. Each report service overrides GetSqlString, which
 * takes a query template and fills its {0} slot with a filter of extra AND clauses. That filter
 * comes from request conditions, the operator's branch scope (GetGrantBranch, IsBranchHeader) and
 * brand or item-class data rights (UsePriceDataAuthorization, CheckDataGrant). The item report
 * also fills a {1} slot with an optional ORDER BY. The query and the SqlParameter list must be run
 * together, because the filter clauses refer to parameters such as @branch_no that are only added
 * when the same condition key is present.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Phone 
{
    #region 会员返利分析

    /// <summary>
    /// Row shape for the salesperson VIP report; vip_nums is nullable, so a missing count stays
    /// null instead of becoming zero.
    /// </summary>
    public class RptSaleManCreateVipAnalysisDTO : BasePhoneReportDTO
    {
        public string code_name { get; set; }
        public string branch_name { get; set; }

        public string sale_man { get; set; }

        public int? vip_nums { get; set; }

    }
    #endregion

    #region 营业员销售统计表

    /// <summary>
    /// One row per branch and salesperson in the sales report, with sales money, deduction amount
    /// and their ratio.
    /// </summary>
    public class RptSaleManPerAnalysisDTO : BasePhoneReportDTO
    {
        public string branch_name { get; set; }

        public string sale_name { get; set; }

        /// <summary>
        /// Net sales money: retail amount minus retail return amount, summed over the date range.
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// Summed deduction amount for the salesperson and branch in the date range, or 0 when
        /// there are no deduction rows.
        /// </summary>
        public decimal? dpfm_amt { get; set; }

        /// <summary>
        /// dpfm_amt divided by sale_money, or 0 when sale_money is 0; for example, deductions of
        /// 100 on sales of 2000 give 0.05.
        /// </summary>
        public decimal? rate { get; set; }
    }

    public partial class RptSaleManPerAnalysisAppservice : BasePhoneReportAppService<RptSaleManPerAnalysisDTO>
    {
        /// <summary>
        /// Returns the salesperson sales query with every optional filter inlined at {0}; the dates
        /// and any LIKE values stay as parameters, which GetParams supplies.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, 
                            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query reads daily salesperson totals (alias a) and takes the cost price
            // from the daily stock summary of the branch's first four characters, falling back to
            // a.cost_price and then 0. Profit is sales money minus (sold − returned + sent qty) ×
            // cost price. The deduction subquery b is joined by branch and salesperson and is
            // filtered only by date, so the filters placed at {0} do not narrow it.
            string sqlStr = "";
            StringBuilder whereStr = new StringBuilder();

            // 营业员销量分析（分配率模式）营业员销量排行
            sqlStr = @" 
SELECT  y.branch_no ,
        y.branch_name ,
        sale_man=y.sale_id ,
        y.sale_name ,
        y.sale_qty ,
        y.send_qty ,
        y.sale_money ,
        profit_amt,
        y.profit_rate,
        dpfm_amt = ISNULL(b.deduct_amt, 0) ,
        (CASE y.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / y.sale_money END) AS rate
FROM    ( 
                    select branch_no ,
                            branch_name ,
                            sale_id ,
                            sale_name ,
                            sale_qty = sum(sale_qty),
                            send_qty = sum(send_qty),
                            sale_money = sum(sale_money),
                            profit_amt = sum(sale_money) - sum(cost_qty * cp),
                            case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
                    from 
                    (
                            SELECT    f.branch_no ,
                            f.branch_name ,
                            saleman.sale_id ,
                            saleman.sale_name ,
                            a.oper_date,
                            t_bd_item_info.item_no,
                            t_bd_item_info.item_clsno,
                            t_bd_item_info.item_brand,
                            sale_qty = a.pos_qty - a.pos_ret_qty ,
                            send_qty=a.pos_send_qty ,
                            sale_money = a.pos_amt - a.pos_ret_amt,
                            cost_qty = a.pos_qty - a.pos_ret_qty + a.pos_send_qty,
                            case when m.cost_price is null then  isnull(a.cost_price,0) else  m.cost_price end as cp
                    FROM      t_da_saleman_daysum a with(nolock)
                            INNER JOIN t_bd_item_info with(nolock) ON t_bd_item_info.item_no = a.item_no
                            LEFT JOIN t_rm_saleman saleman with(nolock) ON saleman.sale_id = a.sale_id
                            LEFT JOIN t_bd_branch_info f with(nolock) ON a.branch_no = f.branch_no
                            left outer join t_da_jxc_daysum m with(nolock) on a.item_no = m.item_no 
                                                        and left(a.branch_no,4) =  m.branch_no
                                                        and a.oper_date = m.oper_date 
							where (1=1) 
								and a.oper_date >= @beginDate  AND a.oper_date <= @endDate 
								{0}
                )y                  
                WHERE 1=1  
            GROUP BY  branch_no ,
                    branch_name ,
                    sale_id ,
                    sale_name
        ) y
        LEFT JOIN ( SELECT  a.branch_no ,
                            a.sale_man ,
                            deduct_amt = SUM(a.deduct_amt)
                    FROM    t_da_saleman_deduct_flow as a  with(nolock)
                            INNER JOIN t_bd_item_info with(nolock) ON t_bd_item_info.item_no = a.item_no
                        WHERE 1=1  
							AND a.oper_date >= @beginDate  
							AND a.oper_date <= @endDate 
                    GROUP BY a.branch_no ,
                            a.sale_man
                    ) b ON b.sale_man = y.sale_id
                            AND b.branch_no = y.branch_no  
                ";

            // The branch filter matches on the first four characters of the branch number;
            // GetParams adds a trailing '%', so the input works as a prefix.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no ");
            }
            // The salesperson filter is a prefix match as well, because GetParams appends '%' to
            // @sale_man.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.sale_id LIKE @sale_man ");
            }

            // The grant branch string is pasted straight into the SQL below, either as a single
            // value or inside IN(...), so its format has to suit both uses.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Branch-scope and sale_flag restrictions are skipped only for operator "1001"; every
            // other operator goes through one of the three branch cases.
            if (currentOperId != "1001")
            {
                // With sale_flag set, rows are limited to one salesperson, whose id GetParams
                // binds to @sale_id.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereStr.Append(" and( a.sale_id = @sale_id ) ");
                }

                // For a login branch other than "0000", an empty grant gives "1=2", which returns
                // no rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A branch header sees the branches whose branch_header is the grant
                        // value, plus the trade_type '1' branch with that number; other branches
                        // see only rows whose four-character branch prefix equals the grant value.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereStr.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            whereStr.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // A "0000" area login is limited to its granted branches, and trade_type '1'
                    // branches are removed even when they are granted.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereStr.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");

                        whereStr.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // A "0000" login without an area login is true whenever this branch is
                    // reached. The grant value only decides between no rows and the fixed rule,
                    // which keeps branches whose header is '0000' and that are not trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereStr.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
            }

            DataRightType dataRightType = default(DataRightType);
            string authorizedVals = null;
            bool pluginFlag = UsePriceDataAuthorization();
            // CheckDataGrant runs whatever the plugin setting is, but its result only matters when
            // UsePriceDataAuthorization returns true.
            bool grantFlag = CheckDataGrant(currentOperId, out dataRightType, out authorizedVals);
            // With price-data authorization on, an operator without a grant gets "1=2"; a grant of
            // a type other than brand or item class adds no filter. With authorization off, no
            // data-right filter is added.
            if (pluginFlag)
            {
                if (grantFlag)
                {
                    if (dataRightType == DataRightType.DataRightType_Brand)
                    {
                        // The setting chooses between exact brand matching ("1") and prefix
                        // matching, where the first two or the first one brand characters must be
                        // in the authorized list.
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            // authorizedVals is inserted as-is inside IN(...), so it must already
                            // be a comma-separated list of quoted SQL literals.
                            whereStr.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", authorizedVals);
                        }
                        else
                        {
                            whereStr.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", authorizedVals);
                        }
                    }
                    else if (dataRightType == DataRightType.DataRightType_ItemCls)
                    {
                        // Item classes always match by prefix: a class passes if its first two or
                        // its first one characters are authorized.
                        whereStr.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", authorizedVals);
                    }
                }
                else
                {
                    whereStr.Append(" AND 1=2");
                }
            }
            // string.Format fills only {0}, so the template must contain no other braces.
            string executeSql = string.Format(sqlStr, whereStr);

            return executeSql;
        }

        /// <summary>
        /// Builds the parameters that the query and filter refer to; a key is added only when its
        /// condition is present and not blank.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {

            DateTime? nowtime = DateTime.Now;
            List<SqlParameter> paramList = new List<SqlParameter>();
            // @beginDate defaults to an early fixed date when the value is non-blank but cannot be
            // read as a date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintimenn = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begintime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begintimenn.HasValue)
                {
                    begintime = begintimenn.Value;
                }
                paramList.Add(new SqlParameter("@beginDate", begintime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }

            // If endDate is missing or blank, @endDate is not added, even though the query text
            // always uses it.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endtiem = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endtiem.HasValue)
                {
                    // An end date at or after the current moment is capped to the time captured at
                    // the start of the method, so results stop at the moment of the request.
                    if (DateTime.Compare(endtiem.Value, DateTime.Now) >= 0)
                    {
                        if (nowtime != null)
                        {
                            endTime = nowtime.Value;
                        }
                    }
                    else
                    {
                        // An end value carrying a time of day is kept as given; a bare date at
                        // midnight is extended to 23:59:59 of that day, so the whole day is
                        // included.
                        if (endtiem.Value.TimeOfDay.Ticks > 0)
                        {
                            endTime = endtiem.Value;
                        }
                        else
                        {
                            endTime = endtiem.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }

                }
                paramList.Add(new SqlParameter("@endDate", endTime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed branch text plus '%' is sent as VarChar of size 8.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The trimmed salesperson text plus '%' is sent as VarChar of size 6.
                paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // @sale_id is added whenever sale_flag is true; a missing sale_id gives an empty
                // string, which matches no salesperson.
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                paramList.Add(new SqlParameter("@sale_id", saleId));
            }

            return paramList;
        }

    }
    #endregion

    #region   商品销售分析表



    public class RptSaleQueryByItemDTO : BasePhoneReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }

        public decimal? sale_qty { get; set; }

        public decimal? sale_amt { get; set; }
    }

    public partial class RptSaleQueryByItemAppservice : BasePhoneReportAppService<RptSaleQueryByItemDTO>
    {
        /// <summary>
        /// Allowed ORDER BY columns. Only these names can reach the SQL text, compared
        /// case-insensitively; any other sortField leaves the result unsorted.
        /// </summary>
        private static readonly string[] SortFields = { "item_no", "item_name", "sale_qty", "sale_amt", "so_qty", "so_amt", "avg_cost_amt", "avg_profit_amt", "avg_rate" };

        /// <summary>
        /// Returns the item sales query with the filter at {0} and an optional ORDER BY at {1};
        /// here a is t_da_jxc_daysum and b is t_bd_item_info.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlStr = "";
            StringBuilder whereStr = new StringBuilder();
            StringBuilder orderStr = new StringBuilder();
            // @flag chooses which quantities and amounts are summed: '前台零售' takes retail qty −
            // returns + sent qty, '后台批发' takes so_qty, and '全部' adds the two; any other value
            // gives 0. avg_rate always divides profit by wholesale plus net retail amount,
            // whatever the flag. Dates are compared as yyyy-mm-dd text, so both end days are
            // included in full. Rows with no movement are dropped before grouping, and items whose
            // totals are all zero are dropped after it.
            sqlStr = @" 

select item_no,item_name,so_qty as sale_qty, so_amt as sale_amt 
from (
	SELECT 
		A.item_no,B.item_name, 
		isnull(sum(
			case @flag 
				when '前台零售'
				then isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)
				when '后台批发'
				then isnull(A.so_qty,0) 
				when '全部'  
				then isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)
				else 0 
			end 
		),0)  as so_qty,
		isnull(sum(
		case @flag 
				when '前台零售'
				then isnull(pos_amt,0) - isnull(pos_ret_amt,0) 
				when '后台批发'
				then isnull(A.so_amt,0)
				when '全部'
				then isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) 
				else 0 
			end 
		),0)  as so_amt,
		isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
		isnull(sum(A.avg_profit_amt),0) as avg_profit_amt,
		CASE ISNULL(SUM(A.so_amt + pos_amt - pos_ret_amt), 0) WHEN 0 THEN 0  ELSE 
		isnull(sum(A.avg_profit_amt),0)/ISNULL(SUM(A.so_amt + pos_amt - pos_ret_amt), 0)  END AS avg_rate
	FROM t_da_jxc_daysum A 
	left join t_bd_item_info  B on   A.item_no = B.item_no
	left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
	WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {0}                                
			and (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
	GROUP BY A.item_no,B.item_name,B.unit_no,B.item_size
) AA where  (so_qty<>0 or so_amt<>0 or avg_cost_amt<>0 or avg_profit_amt<>0 )
{1}
                ";


            // Unlike the salesperson report, this branch filter matches the whole branch number
            // with LIKE, not its first four characters.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // One search value is matched against item number, sub-number, name and remark,
                // joined by OR inside one AND group.
                whereStr.Append(" AND (( a.item_no LIKE @search ) or b.item_subno LIKE @search or b.item_name LIKE @search or b.item_rem LIKE @search )  ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND b.item_clsno LIKE @item_clsno ");
            }
            // The branch-scope rules that follow are the same as in the salesperson report,
            // applied to a.branch_no of the daily stock summary.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereStr.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            whereStr.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereStr.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");

                        whereStr.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereStr.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
            }
            DataRightType dataRightType = default(DataRightType);
            string authorizedVals = null;
            bool pluginFlag = UsePriceDataAuthorization();
            bool grantFlag = CheckDataGrant(currentOperId, out dataRightType, out authorizedVals);
            // Brand and item-class rights apply to b (item info) here, with the same exact or
            // prefix rules as the salesperson report.
            if (pluginFlag)
            {
                if (grantFlag)
                {
                    if (dataRightType == DataRightType.DataRightType_Brand)
                    {
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            whereStr.AppendFormat(" AND (b.item_brand IN({0})) ", authorizedVals);
                        }
                        else
                        {
                            whereStr.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", authorizedVals);
                        }
                    }
                    else if (dataRightType == DataRightType.DataRightType_ItemCls)
                    {
                        whereStr.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", authorizedVals);
                    }
                }
                else
                {
                    whereStr.Append(" AND 1=2");
                }
            }

            // Sorting needs both sortDirect and sortField to be non-blank; if either is missing,
            // {1} stays empty and no ORDER BY is added.
            if ((conditions.ContainsKey("sortDirect") && !string.IsNullOrEmpty(conditions["sortDirect"].ToObject<string>().Trim())) &&
                (conditions.ContainsKey("sortField") && !string.IsNullOrEmpty(conditions["sortField"].ToObject<string>().Trim())))
            {
                string sortField = conditions["sortField"].ToObject<string>().Trim();
                if (SortFields.Contains(sortField, StringComparer.OrdinalIgnoreCase))
                {
                    // sortDirect "1" gives ASC and any other non-blank value gives DESC; the field
                    // text is taken as sent, after it has matched the whitelist.
                    orderStr.Clear().Append(string.Format("{0} {1} {2}", "ORDER BY", sortField, (conditions["sortDirect"].ToObject<string>().Trim() == "1" ? "ASC" : "DESC")));
                }
            }
            // The two builders fill {0} and {1}; the CASE bodies in the template contain no
            // braces, so string.Format does not touch them.
            string executeSql = string.Format(sqlStr, whereStr, orderStr);

            return executeSql;
        }

        /// <summary>
        /// 同一查询，供前台零售销售(RptSaleQueryByPosAppservice，@flag 固定为“前台零售”)使用
        /// </summary>
        internal string SaleSql(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Passes the arguments straight through, so the caller gets the same filters, branch
            // scope and sorting as this report.
            return GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

    }
    #endregion
}
