/*
 * Builds the T-SQL text and parameters for a sales report grouped by branch and item category,
 * with optional branch stock columns. GetSqlString first asks GetSqlCondtions for WHERE fragments
 * and a data-grant flag. When the stock setting is on and the grant holds, it runs two totals
 * queries whose results become the denominators of the share columns. It then assembles the main
 * query from a grouped daily-sum subquery joined to category, branch, area and grouped stock data.
 * GetParams supplies the SqlParameter values that the fragments name, so both methods must read
 * the same condition keys. GetBranchInfo feeds the branch-category and trade-type filters.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 按门店和商品类别统计销售情况表（无合并组），性能优化，单据和库存使用单独的查询统计
    /// </summary>
    public partial class RptSaleAnalysisClassNoGroupAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// Returns the full report query; totals are computed here, before the main text is built,
        /// because the share columns embed them as numeric literals.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            //包含库存数据，ERP类型 1查询库存和成本， 0只销售统计
            bool hasStock = this._sysSetSrv.GetSystemValByVarId("ixsavel_customize") == "1";

            //取汇总信息

            //销售总额
            decimal totalSaleAmt = 0;
            //总毛利
            decimal totalCostAmt = 0;
            //总库存
            decimal totalStockCostAmt = 0;

            // Placeholder value only; GetSqlCondtions always assigns it through its out parameter
            // before it is read.
            bool hasDataGrant = true;
            //是否有库存查看权限
            bool hasStockRight = base.GrantSrv.HasStockRight(currentOperId);
            // Every fragment refers to columns through the aliases a and b, so each query below
            // must alias its fact table as a and t_bd_item_info as b.
            List<string> condtions = GetSqlCondtions(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, out hasDataGrant);

            StringBuilder builder = new StringBuilder();

            // Without a data grant the totals stay 0, which makes every share column fall back to
            // 0.00 below.
            if (hasDataGrant)
            {
                if (hasStock)
                {
                    // Total cost is net issued quantity times cost price, e.g. sale 10 + gift 2 −
                    // return 1 = 11 units at 5.00 gives 55.00.
                    builder.Append(@"SELECT SUM(a.sale_amt - a.ret_amt) AS sale_amt, SUM((a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS cost_amt
FROM t_rm_daysum a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
                    // The first fragment gets WHERE and later ones AND; an empty condition list
                    // yields no WHERE clause, so the totals cover the whole table.
                    string sqlPre = "WHERE";
                    for (int i = 0; i < condtions.Count; i++)
                    {
                        builder.AppendFormat("{0} {1}{2}", sqlPre, condtions[i], Environment.NewLine);
                        sqlPre = "AND";
                    }
                    // The same parameter list is built for every query so that each @name used by
                    // a fragment has a value.
                    using (var dt = Repository.Database.SqlQueryForDatatable(builder.ToString(), CommandType.Text, GetParams(conditions, null).ToArray()))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            totalSaleAmt = dt.Rows[0]["sale_amt"].Get<decimal>();
                            // The variable holds gross profit, not cost: sales 1000 minus cost 600
                            // stores 400, later used as the profit_per denominator.
                            totalCostAmt = totalSaleAmt - dt.Rows[0]["cost_amt"].Get<decimal>();
                        }
                    }
                    // The builder is reused for the stock total, so its sales text must be cleared
                    // first.
                    builder.Clear();

                    builder.Append(@"SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt
FROM t_im_branch_stock a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
                    sqlPre = "WHERE";
                    for (int i = 0; i < condtions.Count; i++)
                    {
                        String sqlItem = condtions[i];
                        // Stock rows carry no operation date, so the date range fragments are
                        // skipped for this table.
                        if (sqlItem.Contains("oper_date")) continue;
                        builder.AppendFormat("{0} {1}{2}", sqlPre, sqlItem, Environment.NewLine);
                        sqlPre = "AND";
                    }
                    var stockData = Repository.Database.SqlQuery<decimal?>(builder.ToString(), GetParams(conditions, null).ToArray());
                    // SUM over no matching rows returns NULL, which arrives as null here and
                    // leaves the stock total at 0.
                    decimal? stockCostAmt = stockData.FirstOrDefault();
                    if (stockCostAmt != null)
                    {
                        totalStockCostAmt = stockCostAmt.Value;
                    }
                }
            }

            // Clears whatever the totals step left behind; when that step did not run the builder
            // is already empty.
            builder.Clear();
            // profit_rate is profit over net sales, e.g. 30 / (120 − 20) = 0.3; the CASE returns 0
            // when net sales are zero to avoid division by zero.
            builder.Append(@"SELECT a.branch_no, a.item_clsno, a.sale_qty, a.sale_amt, a.ret_qty, a.ret_amt, a.giv_qty, a.giv_amt, a.sum_qty, a.sum_amt,
a.profit_amt, a.pre_amt, a.not_tax_amt,
b.item_clsname, c.branch_name, c.branch_clsno, d.branch_clsname,
a.sale_amt - a.ret_amt - a.not_tax_amt AS tax_amt,
CASE WHEN a.sale_amt <> a.ret_amt THEN a.profit_amt / (a.sale_amt - a.ret_amt) ELSE 0 END AS profit_rate");
            if (hasStock)
            {
                // Without the stock-view right the quantity column is the constant 0.00, while the
                // stock cost column is still read from the stock subquery.
                builder.AppendFormat(", {0} AS stock_qty, ISNULL(e.stock_cost_amt, 0) AS stock_cost_amt", hasStockRight ? "ISNULL(e.stock_qty, 0)" : "0.00");
            }
            else
            {
                // Constant columns keep the result shape the same whether or not stock is
                // included.
                builder.Append(", 0.00 AS stock_qty, 0.00 AS stock_cost_amt");
            }
            if (totalSaleAmt != 0)
            {
                // The total is written into the SQL as a two-decimal literal, e.g. 1234.567
                // becomes 1234.57, giving each row its fraction of net sales.
                builder.AppendFormat(", (a.sale_amt - a.ret_amt) / {0:F2} AS sale_per", totalSaleAmt);
            }
            else
            {
                builder.Append(", 0.00 AS sale_per");
            }

            // A zero profit total would divide by zero in SQL, so the share is fixed at 0.00
            // instead.
            if (totalCostAmt != 0)
            {
                builder.AppendFormat(", a.profit_amt / {0:F2} AS profit_per", totalCostAmt);
            }
            else
            {
                builder.Append(", 0.00 AS profit_per");
            }

            // The stock share uses the stock total from the second totals query; with no stock
            // data it stays 0 and the constant branch is used.
            if (totalStockCostAmt != 0)
            {
                builder.AppendFormat(", ISNULL(e.stock_cost_amt, 0) / {0:F2} AS stock_cost_per", totalStockCostAmt);
            }
            else
            {
                builder.Append(", 0.00 AS stock_cost_per");
            }

            // The inner query groups daily sums by branch and category; not_tax_amt strips tax per
            // row, e.g. net 113 at sale_tax 0.13 gives 100, and a missing rate counts as 0.
            builder.Append(@"
FROM (
  SELECT a.branch_no, b.item_clsno,
  SUM(a.sale_qty) AS sale_qty, SUM(a.sale_amt) AS sale_amt,
  SUM(a.ret_qty) AS ret_qty, SUM(a.ret_amt) AS ret_amt,
  SUM(a.giv_qty) AS giv_qty, SUM(a.giv_amt) AS giv_amt,
  SUM(a.sale_qty - a.ret_qty + a.giv_qty) AS sum_qty,
  SUM(a.sale_amt - a.ret_amt) AS sum_amt,
  SUM(a.sale_amt - a.ret_amt - (a.sale_qty + a.giv_qty - a.ret_qty) * a.cost_price) AS profit_amt,
  SUM(a.pre_amt) AS pre_amt,
  SUM((a.sale_amt - a.ret_amt) / (1 + ISNULL(b.sale_tax, 0))) AS not_tax_amt
  FROM t_rm_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
            if (hasDataGrant)
            {
                string sqlPre = "WHERE";
                for (int i = 0; i < condtions.Count; i++)
                {
                    builder.AppendFormat("{0} {1}{2}", sqlPre, condtions[i], Environment.NewLine);
                    sqlPre = "AND";
                }
            }
            else
            {
                // An always-false predicate keeps the column layout but returns no rows when the
                // operator has no data grant.
                builder.Append("WHERE 1 = 2 ");
            }

            // LEFT JOINs keep grouped rows even when their category, branch or branch area has no
            // master record, leaving those names NULL.
            builder.Append(@"GROUP BY a.branch_no, b.item_clsno
) a
LEFT JOIN t_bd_item_cls b WITH(NOLOCK) ON a.item_clsno = b.item_clsno
LEFT JOIN t_bd_branch_info c WITH(NOLOCK) ON a.branch_no = c.branch_no
LEFT JOIN t_bd_branch_area d WITH(NOLOCK) ON c.branch_clsno = d.branch_clsno
");
            if (hasStock)
            {
                // Stock is grouped on the same branch and category keys as sales so it can be
                // joined row for row as alias e.
                builder.Append(@"LEFT JOIN (
  SELECT a.branch_no, b.item_clsno,
  SUM(a.stock_qty) AS stock_qty, SUM(a.stock_qty * a.avg_cost) AS stock_cost_amt
  FROM t_im_branch_stock a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
");
                if (hasDataGrant)
                {
                    // Same fragment list as the sales subquery minus the date fragments, since the
                    // stock table has no operation date.
                    string sqlPre = "WHERE";
                    for (int i = 0; i < condtions.Count; i++)
                    {
                        String sqlItem = condtions[i];
                        if (sqlItem.Contains("oper_date")) continue;

                        builder.AppendFormat("{0} {1}{2}", sqlPre, sqlItem, Environment.NewLine);
                        sqlPre = "AND";
                    }
                }
                else
                {
                    builder.Append("WHERE 1 = 2 ");
                }

                // A LEFT JOIN keeps categories that sold but hold no stock; their stock columns
                // come out through ISNULL as 0.
                builder.Append(@"GROUP BY a.branch_no, b.item_clsno
) e ON a.branch_no = e.branch_no AND a.item_clsno = e.item_clsno
");
            }

            // The zero-sale filter is added only when the key is present and its value is not "1";
            // an absent key keeps zero-quantity rows.
            if (conditions.ContainsKey("zero_sale"))
            {
                string sumWithZero = (conditions["zero_sale"]).ToString().Trim();

                if (sumWithZero != "1")
                {
                    // This WHERE applies to the outer query, filtering on the summed net quantity
                    // of the grouped subquery a.
                    builder.Append("WHERE a.sum_qty <> 0");
                }

            }

            return builder.ToString();
        }

        /// <summary>
        /// Adds one parameter per non-empty condition; prefix fields get a trailing % for LIKE,
        /// e.g. branch_no "01" becomes "01%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty((conditions["branch_no"]).ToObject<string>().Trim()))
                sqlParams.Add(new SqlParameter("@branch_no", (conditions["branch_no"]).ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty((conditions["item_no"]).ToObject<string>().Trim()))
                sqlParams.Add(new SqlParameter("@item_no", (conditions["item_no"]).ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty((conditions["item_subno"]).ToObject<string>().Trim()))
                sqlParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty((conditions["combine_sta"]).ToObject<string>().Trim()))
                sqlParams.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            // The parameter name differs from the condition key; it must match the @counter_id
            // used in the EXISTS fragment.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty((conditions["rm_counter"]).ToObject<string>().Trim()))
                sqlParams.Add(new SqlParameter("@counter_id", conditions["rm_counter"].ToObject<string>().Trim()));
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty((conditions["item_clsno"]).ToObject<string>().Trim()))
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty((conditions["item_brand"]).ToObject<string>().Trim()))
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty((conditions["online_year"]).ToObject<string>().Trim())) //上市年月
                sqlParams.Add(new SqlParameter("@online_year", (conditions["online_year"]).ToObject<string>().Trim()));

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty((conditions["supcust_no"]).ToObject<string>().Trim()))//供应商编码
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty((conditions["year_no"]).ToObject<string>().Trim())) //年份
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty((conditions["season_id"]).ToObject<string>().Trim())) //季节
                sqlParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            // Named @fabric_no to match the fragment built from the fabric_id key.
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty((conditions["fabric_id"]).ToObject<string>().Trim())) //面料编号
                sqlParams.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));

            // Named @price_property to match the fragment built from the pricefea_id key.
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty((conditions["pricefea_id"]).ToObject<string>().Trim())) //价格属性
                sqlParams.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty((conditions["age_id"]).ToObject<string>().Trim())) //年龄段
                sqlParams.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));

            // 过滤前端设定的排除查询字段
            FilterExactQueryFields(conditions, sqlParams);

            // The time argument is not read; callers here pass null.
            return sqlParams;
        }

        /// <summary>
        /// 取查询字符串
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="hasDataGrant">是否具有数据权限</param>
        /// <returns></returns>
        private List<string> GetSqlCondtions(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, out bool hasDataGrant)
        {
            //门店查询接口是否多选
            bool morechoice_StockQuery = this._sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1";
            // Loaded lazily by the branch-category and trade-type filters so the branch table is
            // queried at most once per call.
            List<t_bd_branch_info> lstBranchInfo = null;
            //定义一个权限门店编码集合
            List<string> lstPermBranch = new List<string>();
            //定义一个条件列表
            List<string> lstCondition = new List<string>();

            //头表日期处理
            string beginDateStr;
            DateTime beginDate;
            if (conditions.ContainsKey("beginDate"))
            {
                // Text that does not parse as a date is ignored, so no lower bound is applied
                // rather than failing the query.
                beginDateStr = ((string)conditions["beginDate"]).Trim();
                if (beginDateStr.Length > 0 && DateTime.TryParse(beginDateStr, out beginDate))
                {
                    // Dates are written as yyyy-MM-dd literals, and the range includes both the
                    // begin and end dates.
                    lstCondition.Add(string.Format("a.oper_date >= '{0:yyyy-MM-dd}'", beginDate));
                }
            }

            string endDateStr;
            DateTime endDate;
            if (conditions.ContainsKey("endDate"))
            {
                endDateStr = ((string)conditions["endDate"]).Trim();
                if (endDateStr.Length > 0 && DateTime.TryParse(endDateStr, out endDate))
                {
                    lstCondition.Add(string.Format("a.oper_date <= '{0:yyyy-MM-dd}'", endDate));
                }
            }

            //门店条件
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty((conditions["branch_no"]).ToObject<string>().Trim()))
                lstCondition.Add("a.branch_no LIKE @branch_no");

            //商品条件
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty((conditions["item_no"]).ToObject<string>().Trim()))
                lstCondition.Add("a.item_no LIKE @item_no");
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty((conditions["supcust_no"]).ToObject<string>().Trim()))//供应商编码
            {
                lstCondition.Add("b.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty((conditions["item_subno"]).ToObject<string>().Trim()))
                lstCondition.Add("b.item_subno LIKE @item_subno");

            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty((conditions["combine_sta"]).ToObject<string>().Trim()))
                lstCondition.Add("b.combine_sta = @combine_sta");
            // Counter filtering looks up branch prices under the first four characters of the
            // branch code, so any branch code sharing that prefix uses the same price record.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty((conditions["rm_counter"]).ToObject<string>().Trim()))
                lstCondition.Add(@"EXISTS (SELECT 1 FROM t_pc_branch_price t1 WITH(NOLOCK) WHERE t1.branch_no = LEFT(a.branch_no, 4) AND t1.item_no = a.item_no AND t1.counter_id = @counter_id)");
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty((conditions["year_no"]).ToObject<string>().Trim())) //年份
                lstCondition.Add("b.year_no LIKE @year_no");
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty((conditions["season_id"]).ToObject<string>().Trim())) //季节
                lstCondition.Add("b.season_no = @season_id");

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty((conditions["online_year"]).ToObject<string>().Trim())) //上市年月
                lstCondition.Add("CONVERT(CHAR(10), b.newprod_tiem, 23) = @online_year");

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty((conditions["fabric_id"]).ToObject<string>().Trim())) //面料编号
                lstCondition.Add("b.fabric_no = @fabric_no");

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty((conditions["pricefea_id"]).ToObject<string>().Trim())) //价格属性
                lstCondition.Add("b.price_property = @price_property");

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty((conditions["age_id"]).ToObject<string>().Trim())) //年龄段
                lstCondition.Add("b.age_id = @age_id");

            if (conditions.ContainsKey("item_clsno"))
            {
                var item_clsno = ((string)conditions["item_clsno"]).Trim();
                if (item_clsno.Length > 0)
                {
                    // In multi-select mode the value is a semicolon list turned into quoted
                    // literals, e.g. "01;0'2" becomes '01','0''2' with quotes doubled; otherwise
                    // the prefix parameter is used.
                    if (morechoice_StockQuery)
                    {
                        var itemClsNoString = item_clsno.Split(';');
                        item_clsno = string.Join(",", itemClsNoString.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        lstCondition.Add(string.Format("b.item_clsno IN ({0})", item_clsno));
                    }
                    else
                    {
                        lstCondition.Add("b.item_clsno LIKE @item_clsno");
                    }
                }
            }

            if (conditions.ContainsKey("item_brand"))
            {
                var item_brand = ((string)conditions["item_brand"]).Trim();
                if (item_brand.Length > 0)
                {
                    // Same multi-select handling as item category, applied to brand.
                    if (morechoice_StockQuery)
                    {
                        var itemBrandStrings = item_brand.Split(';');
                        item_brand = string.Join(",", itemBrandStrings.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        lstCondition.Add(string.Format("b.item_brand IN ({0})", item_brand));
                    }
                    else
                    {
                        lstCondition.Add("b.item_brand LIKE @item_brand");
                    }
                }
            }

            // When price data authorization is on, an operator without a grant gets an empty
            // condition list and hasDataGrant false, which empties every query.
            if (UsePriceDataAuthorization())
            {
                //对于商品价格的查询需要商品权限
                DataRightType rightType = default;
                string dataRightKey = default;
                var hasRightGrant = CheckDataGrant(currentOperId, out rightType, out dataRightKey);
                //总部
                if (hasRightGrant)
                {
                    ///总部(总部则判断boss权限)
                    if (rightType == DataRightType.Branch)
                    {
                        // Branch-type rights restrict the two-character category prefix to the key
                        // list, which is inserted into the IN clause exactly as returned.
                        lstCondition.Add(string.Format("LEFT(b.item_clsno, 2) IN ({0})", dataRightKey));
                    }
                }
                else
                {
                    lstCondition.Clear();
                    hasDataGrant = false;
                    return lstCondition;
                }
            }

            //是否有日期权限
            hasDataGrant = true;
            //门店大类的权限,门店查询不优化
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty((conditions["branch_clsno"]).ToObject<string>().Trim()))
            {
                // Fields named in exactFields are matched exactly rather than by prefix.
                List<String> exactFields = new List<string>();
                if (conditions.ContainsKey("exactFields"))
                {
                    exactFields = conditions["exactFields"].ToObject<List<string>>();
                }
                if (lstBranchInfo == null)
                {
                    lstBranchInfo = GetBranchInfo();
                }
                //这代表从门店大类向下的权限情况
                string clsNo = ((string)conditions["branch_clsno"]).Trim();
                var branchNos = new List<string>();
                //如果传过来的字段是精确查询， 仅取这一级的门店
                if (exactFields.Contains("branch_clsno"))
                {
                    // Exact mode takes only branches whose category equals the value, e.g. "01"
                    // matches "01" but not "0101".
                    branchNos = lstBranchInfo.Where(b => b.branch_clsno == clsNo).Select(b => b.branch_no).ToList();
                }
                //否则取这一级向下的所有门店
                else
                {
                    // Prefix mode takes the whole subtree, so "01" also matches "0101" and "0102".
                    branchNos = lstBranchInfo.Where(b => b.branch_clsno.StartsWith(clsNo)).Select(b => b.branch_no).ToList();
                }

                //如果门店大类为空代表跟没有该门店大类下的门店权限
                if (branchNos.Count == 0)
                {

                    lstCondition.Clear();
                    hasDataGrant = false;
                    return lstCondition;
                }

                lstPermBranch.AddRange(branchNos);
            }

            //门店经营方式，按门店权限走
            if (conditions.ContainsKey("divOrganizationType") &&
                !string.IsNullOrEmpty((conditions["divOrganizationType"]).ToObject<string>().Trim()))
            {
                if (lstBranchInfo == null)
                {
                    lstBranchInfo = GetBranchInfo();
                }

                var tradeType = ((string)conditions["divOrganizationType"]).Trim();
                // Branches are matched on trade type; an empty match means nothing can be shown.
                var t_bd_branch_infos = lstBranchInfo.Where(b => b.trade_type == tradeType).Select(b => b.branch_no).ToList();

                //如果为空则没有权限
                if (t_bd_branch_infos.Count == 0)
                {
                    lstCondition.Clear();
                    hasDataGrant = false;
                    return lstCondition;
                }

                // An empty permitted list means no branch restriction yet, so the first filter
                // sets it and later filters intersect with it; an empty intersection ends with no
                // grant.
                lstPermBranch = lstPermBranch.Count == 0 ? t_bd_branch_infos : lstPermBranch.Intersect(t_bd_branch_infos).ToList();
                if (lstPermBranch.Count == 0)
                {
                    lstCondition.Clear();
                    hasDataGrant = false;
                    return lstCondition;
                }
            }

            // A null grant list applies no operator branch restriction, while an empty list denies
            // all data.
            var lstBranchGrant = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (lstBranchGrant != null)
            {
                if (lstBranchGrant.Count == 0)
                {
                    lstCondition.Clear();
                    hasDataGrant = false;
                    return lstCondition;
                }
                // The operator's granted branches intersect with any category or trade-type
                // selection, e.g. {A,B} with grants {B,C} leaves {B}.
                lstPermBranch = lstPermBranch.Count == 0 ? lstBranchGrant : lstPermBranch.Intersect(lstBranchGrant).ToList();
                if (lstPermBranch.Count == 0)
                {
                    lstCondition.Clear();
                    hasDataGrant = false;
                    return lstCondition;
                }
            }

            if (lstPermBranch.Count > 0)
            {
                var lstBranch = string.Join(",", lstPermBranch.Select(b => string.Format("'{0}'", b)));
                // Sales and stock tables both alias as a, so this four-character branch prefix
                // filter works in either query.
                lstCondition.Add(string.Format("LEFT(a.branch_no, 4) IN ({0})", lstBranch));
            }

            return lstCondition;
        }

        /// <summary>
        /// 取门店信息
        /// </summary>
        /// <returns></returns>
        private List<t_bd_branch_info> GetBranchInfo()
        {
            // Only four-character branch codes are loaded, matching the LEFT(branch_no, 4)
            // comparisons used for permissions.
            List<t_bd_branch_info> lstBranch = new List<t_bd_branch_info>();

            var branchSql = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            using (DataTable branchInfo = Repository.Database.SqlQueryForDatatable(branchSql, CommandType.Text))
            {
                if (branchInfo != null && branchInfo.Rows.Count > 0)
                {
                    foreach (DataRow row in branchInfo.Rows)
                    {
                        var branch = new t_bd_branch_info();
                        // Values are trimmed so the equality and StartsWith checks on category and
                        // trade type are not affected by padding.
                        branch.branch_no = row["branch_no"].ToString().Trim();
                        branch.branch_clsno = row["branch_clsno"].ToString().Trim();
                        branch.trade_type = row["trade_type"].ToString().Trim();

                        lstBranch.Add(branch);
                    }
                }
            }
            // Returns an empty list when the query yields nothing, so the callers' filters produce
            // no branches and deny data.
            return lstBranch;
        }
    }
}
