/*
 * Builds the SQL text and parameter lists for phone report queries, and defines their row types.
 * One query compares each salesperson's sales or gross profit with a yearly or monthly target;
 * another totals stock per branch and item. Row types are also declared for item stock detail
 * reports. Each app service overrides GetSqlString, GetParams and GetDefaultSort from
 * BasePhoneReportAppService; GetSqlString fills a {0} placeholder with extra AND clauses whose
 * named parameters GetParams adds under the same condition checks, so the two must change
 * together. The target row type derives the remaining amount and a per-day remaining amount from
 * the queried columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
	#region 销售目标进度分析表
    /// <summary>
    /// Target progress report; picks one of four SQL templates by period (year or month) and target
    /// kind (sales or profit), then appends salesperson, period and branch-access filters.
    /// </summary>
    public class RptSellManTargetAnalysisAppservice :BasePhoneReportAppService<RptSellManTargetAnalysisDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,string currentBranchNo,string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // sql stays empty when target_type is absent or blank, and string.Format on an empty
            // template returns an empty string; GetParams throws for that same input.
            string sql = "";
            var whereSql = new StringBuilder();
            sql = @"";
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                // target_category is read without a ContainsKey check, so it must be present
                // whenever target_type is set; only the value "2" switches to the profit
                // templates, any other value keeps the sales templates.
                var target_category = conditions["target_category"].ToObject<string>().Trim();
                var target_type = conditions["target_type"].ToObject<string>().Trim();
                // "target_year" selects yearly targets (time_type '1') matched on the first four
                // characters of oper_date; any other non-empty value selects monthly targets
                // (time_type '0') matched on the first seven.
                if (target_type == "target_year")
                {
                    // Yearly sales template: the subquery nets so_amt + pos_amt - pos_ret_amt +
                    // pos_send_amt per salesperson and period prefix, the left join keeps targets
                    // with no sales (sale_amt 0), and target_per is actual divided by target, e.g.
                    // 7500 sold against 10000 gives 0.7500; a zero target yields 0 instead of
                    // dividing.
                    sql = @"
                                    select t.year_month,t.code_id,c.sale_name as sale_man,t.sale_amt as target_amt,t.time_type as target_type,t.plan_type,e.branch_no,e.branch_name,
		                            sum(isnull(b.sale_amt,0.00)) as sale_amt,--销售金额
		                            case when t.sale_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.sale_amt,1))  end as target_per--销售完成率
                                    from t_da_sale_target t
                                    left join 
                                    (Select left(oper_date,4)as oper_date,sale_id, sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt)as sale_amt 
                                    from t_da_saleman_daysum d
                                    group by sale_id,left(d.oper_date,4)
                                    )b 
                                    on b.sale_id = t.code_id and t.year_month=b.oper_date
                                    inner join t_rm_saleman c on t.code_id=c.sale_id
                                    LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') e ON e.branch_no=c.branch_no
                                    where t.plan_type='3'
                                    and t.time_type='1' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.sale_name,t.time_type,e.branch_no,e.branch_name
 ";
                    // Profit variant: the target column becomes profit_amt and the actual becomes
                    // (sale_price - cost_price) * (so_qty + pos_qty - pos_ret_qty), e.g. price 30,
                    // cost 20, quantities 5 + 3 - 1 give 70.
                    if (target_category == "2")
                    {
                        sql = @"
                                    select t.year_month,t.code_id,c.sale_name as sale_man,t.profit_amt as target_amt,t.time_type as target_type,t.plan_type,e.branch_no,e.branch_name,
		                            sum(isnull(b.sale_amt,0.00)) as sale_amt,--销售金额
		                            case when t.profit_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.profit_amt,1))  end as target_per--销售完成率
                                    from t_da_sale_target t
                                    left join 
                                    (Select left(oper_date,4)as oper_date,sale_id, sum((sale_price-cost_price)*(so_qty+pos_qty-pos_ret_qty))as sale_amt 
                                    from t_da_saleman_daysum d
                                    group by sale_id,left(d.oper_date,4)
                                    )b 
                                    on b.sale_id = t.code_id and t.year_month=b.oper_date
                                    inner join t_rm_saleman c on t.code_id=c.sale_id
                                    LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') e ON e.branch_no=c.branch_no
                                    where t.plan_type='3'
                                    and t.time_type='1'{0} 
                                    group by t.year_month,t.code_id,t.plan_type,t.profit_amt,c.sale_name,t.time_type,e.branch_no,e.branch_name
 ";
                    }
                }
                else
                {
                    // Monthly sales template; identical to the yearly one except the
                    // seven-character oper_date prefix and time_type '0'.
                    sql = @"
                                    select t.year_month,t.code_id,c.sale_name as sale_man,t.sale_amt as target_amt,t.time_type as target_type,t.plan_type,e.branch_no,e.branch_name,
		                            sum(isnull(b.sale_amt,0.00)) as sale_amt,--销售金额
		                            case when t.sale_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.sale_amt,1))  end as target_per--销售完成率
                                    from t_da_sale_target t
                                    left join 
                                    (Select left(oper_date,7)as oper_date,sale_id, sum(so_amt + pos_amt-pos_ret_amt+pos_send_amt)as sale_amt 
                                    from t_da_saleman_daysum d
                                    group by sale_id,left(d.oper_date,7)
                                    )b 
                                    on b.sale_id = t.code_id and t.year_month=b.oper_date
                                    inner join t_rm_saleman c on t.code_id=c.sale_id
                                    LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') e ON e.branch_no=c.branch_no
                                    where t.plan_type='3'
                                    and t.time_type='0' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.sale_amt,c.sale_name,t.time_type,e.branch_no,e.branch_name
 ";
                    // Monthly profit variant, combining the profit formula with the
                    // seven-character monthly prefix.
                    if (target_category == "2")
                    {
                        sql = @"
                                    select t.year_month,t.code_id,c.sale_name as sale_man,t.profit_amt as target_amt,t.time_type as target_type,t.plan_type,e.branch_no,e.branch_name,
		                            sum(isnull(b.sale_amt,0.00)) as sale_amt,--销售金额
		                            case when t.profit_amt=0 then '0.00' else CONVERT(decimal(16,4),sum(isnull(b.sale_amt,0.00))/isnull(t.profit_amt,1))  end as target_per--销售完成率
                                    from t_da_sale_target t
                                    left join 
                                    (Select left(oper_date,7)as oper_date,sale_id, sum((sale_price-cost_price)*(so_qty+pos_qty-pos_ret_qty))as sale_amt 
                                    from t_da_saleman_daysum d
                                    group by sale_id,left(d.oper_date,7)
                                    )b 
                                    on b.sale_id = t.code_id and t.year_month=b.oper_date
                                    inner join t_rm_saleman c on t.code_id=c.sale_id
                                    LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') e ON e.branch_no=c.branch_no
                                    where t.plan_type='3'
                                    and t.time_type='0' {0}
                                    group by t.year_month,t.code_id,t.plan_type,t.profit_amt,c.sale_name,t.time_type,e.branch_no,e.branch_name
 ";
                    }
                }
            }

            // Same test GetParams uses before adding @sale_man; if the two tests diverge, the
            // clause and its parameter no longer match.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t.code_id LIKE @sale_man ");
            }
            // Always appended, so @year_month must always be supplied; GetParams adds it on every
            // path that does not throw.
            whereSql.Append(" AND t.year_month= @year_month ");

            //数据隔离
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every branch-access clause and sees all rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // grantBranch is spliced into the SQL as raw text, so it must already be valid
                    // in both an = comparison and an IN list; an empty value falls to the 1=2
                    // branch, which returns no rows.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A branch header sees salespeople whose first four branch_no characters
                        // belong to branches headed by grantBranch, or to the grantBranch branch
                        // itself when its trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereSql.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");

                        }
                        else
                        {
                            // A non-header branch is limited to salespeople whose branch_no starts
                            // with grantBranch.
                            whereSql.Append(" AND left(c.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // 1=2 makes the query return no rows instead of leaving it unfiltered.
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Area login at branch "0000": limit to the granted branch list, excluding
                    // branches whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereSql.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                        whereSql.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Non-area login at branch "0000": drop salespeople in branches that have
                        // a header other than "0000" or whose trade_type is '1'; grantBranch only
                        // decides between this and 1=2.
                        whereSql.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
            }
            // The accumulated AND clauses replace {0} in the chosen template, just before its
            // GROUP BY.
            var resultSql = string.Format(sql, whereSql);
            return resultSql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var listParam = new List<SqlParameter>();
            //////查询条件
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                var target_type = conditions["target_type"].ToObject<string>().Trim();
                if (target_type == "target_year")
                {
                    // The period value comes from "year" for yearly targets and "month" otherwise;
                    // that key is read without a ContainsKey check, so it must be present, and it
                    // is compared directly with t.year_month.
                    listParam.Add(new SqlParameter("@year_month", conditions["year"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
                }
                else
                {
                    listParam.Add(new SqlParameter("@year_month", conditions["month"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
                }
            }
            else
            {
                // Rejects requests without a target type, since GetSqlString has no template for
                // that case.
                throw new Exception("请选择要查询的目标类型！");
            }


            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // A trailing % makes this a prefix match on t.code_id; the declared size of 6
                // includes that %.
                listParam.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            return listParam;
        }
        /// <summary>
        /// No default ordering is supplied for this report.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// One row of the target progress report; target_type holds t.time_type, so "1" means yearly
    /// and "0" monthly.
    /// </summary>
    public class RptSellManTargetAnalysisDTO : BasePhoneReportDTO
    {
        public string sale_man { get; set; }
        public decimal? target_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? target_per { get; set; }
        public string target_type { get; set; }
        public string year_month { get; set; }


        /// <summary>
        /// Amount still needed to reach the target, with null amounts treated as 0 and never
        /// negative, e.g. target 10000 and sale 7500 give 2500, while sale 12000 gives 0.
        /// </summary>
        public decimal? un_sale_amt
        {
            get
            {
                decimal target = target_amt ?? 0;
                decimal sale = sale_amt ?? 0;
                return target > sale ? target - sale : 0;
            }
        }

        /// <summary>
        /// Remaining amount spread over the days left in the period; it returns 0 when the period
        /// or type is missing, nothing is left, or the period has ended.
        /// </summary>
        public decimal? avg_un_sale_amt
        {
            get
            {
                if (string.IsNullOrEmpty(year_month) || string.IsNullOrEmpty(target_type))
                {
                    return 0;
                }
                else
                {
                    int restDay = 0;
                    // For a yearly row year_month is a year, so "-01-01" is appended and one year
                    // added to reach the period end; Convert.ToDateTime throws if the text does
                    // not parse.
                    if (target_type == "1")
                    {
                        DateTime nextDt = Convert.ToDateTime(string.Format("{0}-{1}-{2}", year_month.TrimEnd(), "01", "01"));
                        var ts = nextDt.AddYears(1) - DateTime.Now;
                        restDay = ts.Days;
                    }
                    else
                    {
                        // For a monthly row "-01" is appended and one month added; TimeSpan.Days
                        // truncates, so the final partial day counts as 0 days.
                        restDay = (Convert.ToDateTime(string.Format("{0}-{1}", year_month.TrimEnd(), "01")).AddMonths(1) - DateTime.Now).Days;
                    }
                    // restDay <= 0 covers a period that has already ended and avoids dividing by
                    // zero.
                    if (un_sale_amt == null || un_sale_amt == 0 || restDay <= 0)
                    {
                        return 0;
                    }
                    else
                    {
                        // e.g. 2500 remaining with 10 days left gives 250 per day.
                        return un_sale_amt.Value / restDay;
                    }
                }
            }
        }

    }
    #endregion

    #region 店铺库存查询报表
    /// <summary>
    /// Stock per branch and item, optionally filtered by branch prefix and an item text search,
    /// with branch access applied to s.branch_no.
    /// </summary>
    public class RptStockQueryForBranchAppservice :BasePhoneReportAppService<RptStockQueryForBranchDTO>
    {

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var listParam = new List<SqlParameter>();
            //////查询条件
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on s.branch_no.
                listParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // Wrapped in % on both sides for a contains match; the same parameter serves all
                // three LIKE tests in the SQL.
                listParam.Add(new SqlParameter("@search", '%' + conditions["search"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }
            return listParam;
        }


        /// <summary>
        /// 门店商品库存（门店库存表），search 匹配货号、自编码或品名
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // with(nolock) reads the stock table without waiting on locks; SUM collapses multiple
            // stock rows per branch and item into one row.
            string sql = @"SELECT s.branch_no, b.branch_name, s.item_no, i.item_name, SUM(s.stock_qty) AS stock_qty
FROM    t_im_branch_stock s with(nolock) JOIN t_bd_item_info i ON i.item_no = s.item_no JOIN t_bd_branch_info b ON b.branch_no = s.branch_no
WHERE   1=1 {0}
GROUP BY s.branch_no, b.branch_name, s.item_no, i.item_name";
            StringBuilder sb = new StringBuilder();
            // Same non-empty test GetParams uses, so each clause added here has its parameter.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("branch_no")) sb.Append(" AND s.branch_no LIKE @branch_no");
            if (has("search")) sb.Append(" AND (s.item_no LIKE @search OR i.item_subno LIKE @search OR i.item_name LIKE @search)");
            // The access clause is built by WsmReportSql.AppendGrant from the grant branch, with
            // IsBranchHeader passed as a delegate, and applied to s.branch_no.
            Wsm.WsmReportSql.AppendGrant(sb, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo), "s.branch_no");
            return string.Format(sql, sb.ToString());
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// One row of the branch stock query; property names match the SELECT aliases.
    /// </summary>
    public class RptStockQueryForBranchDTO : BasePhoneReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? stock_qty { get; set; }
    }
    #endregion

    #region 品类销售统计

    #endregion

    #region  库存品类统计表

    #endregion

    #region 商品款号重码排查表 
    public partial class RptStockQueryForItemBarcodeAppservice :BasePhoneReportAppService<RptStockQueryForItemBarcodeDTO>
    {


        /// <summary>
        /// Rows of the barcode report are ordered by item_no ascending.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no ASC";
        }
    }

    #endregion

    #region 款号库存数量统计详情 

    public partial class RptStockQueryForItemDetailDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// Item-level stock detail row: recent weekly and monthly sales, prices, stock limits,
        /// stock amounts and a picture reference per branch.
        /// </summary>
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? week_sale_qty { get; set; }
        public decimal? month_sale_qty { get; set; }
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? base_price { get; set; }
        public decimal? min_qty { get; set; }
        public decimal? max_qty { get; set; }
        public decimal? stock_amt { get; set; }
        public decimal? stock_qty { get; set; }
        public string item_picture { get; set; }
    }

    public partial class RptStockQueryForItemBarcodeDetailDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// Barcode-level counterpart of the item detail row, adding barcode, size and color.
        /// </summary>
        public string item_barcode { get; set; }
        public string size_name { get; set; }
        public string color_name { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? week_sale_qty { get; set; }
        public decimal? month_sale_qty { get; set; }
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? base_price { get; set; }
        public decimal? min_qty { get; set; }
        public decimal? max_qty { get; set; }
        public decimal? stock_amt { get; set; }
        public decimal? stock_qty { get; set; }
        public string item_picture { get; set; }
    }
    #endregion
}
