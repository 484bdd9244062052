/*
 * Builds the parameters, filters, grid columns and export formatting for wholesale gross-profit
 * reports on top of BaseReportAppService. For the item summary, GetSqlString passes a select list
 * and a group-by list to WsmReportSql.ProfitSql, then assembles a WHERE fragment whose conditions
 * mirror the parameters that GetParams creates. The two methods must therefore test the same
 * condition keys in the same way. DealColumnsWithOperRights appears in both the app service and
 * the grid-column class; each adds a supplier column according to the user's branch and a cost and
 * profit pair according to price rights. Export hooks rewrite the profit ratio as percent text
 * computed from the amounts. The sheet summary and the two ranking services turn date, branch and,
 * for the rankings, supplier conditions into SQL parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    #region 商品毛利统计表

    /// <summary>
    /// Gross profit by item, with per-row and total profit ratios and cost or profit columns shown
    /// only to users with price rights.
    /// </summary>
    public class RptWholesaleProfitItemSummaryAppService : BaseReportAppService<RptWholesaleProfitItemSummaryDTO>
    {
        /// <summary>
        /// Aggregates for the totals row; each alias matches a property of
        /// RptWholesaleProfitItemSummaryDTO. profit_per is the ratio of the summed profit to the
        /// summed sales, cast to varchar, and falls back to 0 when the summed sales are zero.
        /// </summary>
        protected override string GetSumSqlString()
        {
            //根据实际情况定义汇总;
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(profit_amt) AS profit_amt,convert(varchar,case when sum(sub_amt)<>0 then SUM(profit_amt)/SUM(sub_amt) else 0 end) as profit_per  ";
        }

        /// <summary>
        /// Runs the base rules, then appends to the same list: the supplier column by branch, then
        /// cost and profit by price rights. cols[0].flag is read, so cols must hold at least one
        /// column when this runs, or the indexer throws.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            //销售要货门店编码及名称 head-branch

            BranchService branchServ = new BranchService();
            //是否有主供应商
            t_sys_grid_column_setting _supcust_name = new t_sys_grid_column_setting
            {
                flag = "RptWholesaleProfitItemSummary",
                field = "supcust_name",
                title = "主供应商",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = "",
            };
            OperService oper = new OperService();
            // The operator is loaded before the administrator check, so the lookup also runs for
            // the administrator even though its branch_no is then ignored.
            t_sys_operator userInfo = oper.GetOperator(operId);
            // The system administrator is treated as the head branch "0000" and sees the supplier
            // column without a branch lookup; for anyone else GetOperator must return a user, or
            // reading branch_no fails.
            string headBranch = operId == GlobalVar.AdminId ? "0000" : userInfo.branch_no;
            // GetIsSupVisible is consulted only for non-head branches, because the || stops at the
            // "0000" test.
            if (headBranch == "0000" || branchServ.GetIsSupVisible(headBranch) == "1")
            {
                // Added only for the head branch or a branch whose supplier-visibility flag is
                // "1"; the order index 22 is fixed, not derived from existing columns.
                cols.Add(_supcust_name);
            }
            //折扣率 head-price
            OperGrantService operGrantSev = new OperGrantService();
            // Copies the flag of the first existing column so the new column belongs to the same
            // grid. Its orderIndex of 0 is overwritten once the scan below has found the highest
            // index.
            t_sys_grid_column_setting _avg_cost_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
                title = "成本金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = "",
            };
            // Same shape as the cost column; only the field and the title differ.
            t_sys_grid_column_setting _profit_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "profit_amt",
                title = "毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = "",
            };
            // Cost and profit columns reach the grid only for users holding Normal or CostPrice
            // price rights; without either, both stay hidden.
            List<PriceGrantType> priceRights = operGrantSev.GetPriceRights(operId);
            int? lastMaxOrder = 0;
            // Finds the highest order index already in the grid so the cost and profit columns
            // land after it; null indexes are skipped, and with no positive index the start stays
            // 0.
            foreach (t_sys_grid_column_setting col in cols)
            {
                // The supplier column was added before this scan, so its index 22 counts. If the
                // base columns reach 10 and the supplier column is present, cost and profit get 23
                // and 24; without it they get 11 and 12.
                if (col.orderIndex > lastMaxOrder && col.orderIndex.HasValue && lastMaxOrder.HasValue)
                {
                    lastMaxOrder = col.orderIndex;
                }
            }
            // Cost goes one past the current maximum and profit two past, e.g. a highest index of
            // 22 puts them at 23 and 24.
            _avg_cost_amt.orderIndex = (lastMaxOrder == null ? (int?)null : lastMaxOrder.GetValueOrDefault() + 1);
            _profit_amt.orderIndex = (lastMaxOrder == null ? (int?)null : lastMaxOrder.GetValueOrDefault() + 2);
            // Normal is tested first, and the else ensures that a user holding both Normal and
            // CostPrice receives the pair only once.
            if (priceRights.Contains(PriceGrantType.Normal))
            {
                cols.Add(_avg_cost_amt);
                cols.Add(_profit_amt);
            }
            else if (priceRights.Contains(PriceGrantType.CostPrice))
            {
                cols.Add(_avg_cost_amt);
                cols.Add(_profit_amt);
            }
        }

        /// <summary>
        /// 批发毛利按机构与商品汇总；主供应商为商品的主供应商，经营方式按商品的 item_sup_flag（空视为 'A'）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The group-by list holds the raw main_supcust and pro_code1–6 columns, because the
            // select list turns those raw columns into names through a function call and
            // subqueries. Each pro_codeN is looked up under type S1 to S6 in the same order. A
            // column added to the select list outside an aggregate must also be added to the
            // group-by list.
            string sql = WsmReportSql.ProfitSql(@"t_bd_item_info.item_clsno,
                    (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno) as item_clsname,
                    t_bd_item_info.item_no, t_bd_item_info.item_name, t_bd_item_info.item_subno,
                    dbo.fn_get_sup_name(t_bd_item_info.main_supcust,'S') as supcust_name,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=t_bd_item_info.pro_code1) as pro_code1,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=t_bd_item_info.pro_code2) as pro_code2,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=t_bd_item_info.pro_code3) as pro_code3,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=t_bd_item_info.pro_code4) as pro_code4,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=t_bd_item_info.pro_code5) as pro_code5,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=t_bd_item_info.pro_code6) as pro_code6",
                @"t_bd_item_info.item_clsno, t_bd_item_info.item_no, t_bd_item_info.item_name, t_bd_item_info.item_subno, t_bd_item_info.main_supcust,
                    t_bd_item_info.pro_code1, t_bd_item_info.pro_code2, t_bd_item_info.pro_code3, t_bd_item_info.pro_code4, t_bd_item_info.pro_code5, t_bd_item_info.pro_code6");
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // A condition counts only when its key exists and its trimmed text is non-empty.
            // GetParams applies this same test, so each placeholder appended here has a matching
            // SqlParameter there.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) sb.Append(" AND t_wm_sheet_master.work_date >= @beginDate");
            if (has("endDate")) sb.Append(" AND t_wm_sheet_master.work_date <= @endDate");
            // like works together with the trailing % that GetParams appends, which turns this
            // filter and the item, class and supplier filters below into prefix matches.
            if (has("branch_no")) sb.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            if (has("item_no")) sb.Append(" AND t_bd_item_info.item_no like @item_no");
            if (has("item_clsno")) sb.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            if (has("main_supcust")) sb.Append(" AND t_bd_item_info.main_supcust like @main_supcust");
            // An item with no item_sup_flag counts as sale way 'A'. For example, "A" selects both
            // null flags and 'A', while "B" selects only 'B'. The value "ALL" adds nothing,
            // matching GetParams, which then creates no @sale_way.
            if (has("sale_way") && conditions["sale_way"].ToObject<string>().Trim() != "ALL") sb.Append(" AND ((t_bd_item_info.item_sup_flag IS NULL AND 'A'=@sale_way) OR t_bd_item_info.item_sup_flag = @sale_way)");
            // Adds the branch restrictions for the current operator. IsBranchHeader is passed as a
            // delegate, so it runs only if AppendGrant calls it.
            WsmReportSql.AppendGrant(sb, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo));
            DataRightType rightType;
            string rights;
            // CheckDataGrant reports whether a data right applies and returns its type and rights
            // through the out parameters; AppendDataRight then restricts the items on
            // t_bd_item_info accordingly.
            bool granted = CheckDataGrant(currentOperId, out rightType, out rights);
            // The system value brand_one_level_6bit is read with "0" as its default and passed
            // through unchanged.
            WsmReportSql.AppendDataRight(sb, UsePriceDataAuthorization(), granted, rightType, rights, _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"), "t_bd_item_info");
            // The SQL from ProfitSql serves as the format string, and the filter text is inserted
            // at its placeholder. Any literal brace in that SQL would need to be doubled to
            // survive string.Format.
            return string.Format(sql, sb.ToString());
        }

        /// <summary>
        /// Creates one parameter for each condition that GetSqlString turned into a filter. Each
        /// value is trimmed first, and all code filters except sale_way get a trailing % to make
        /// them prefix matches.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new List<SqlParameter>();
            //根据页面条件设定参数

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-empty text that does not parse as a date throws here, and a null date
                // falls back to 1900-01-01 so the lower bound still exists.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // The default lower bound applies when the text is non-empty but converts to a
                // null date.
                DateTime paramBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    paramBeginDate = beginDate.Value;
                }

                SqlParameter paramBranch = new SqlParameter("@beginDate", paramBeginDate);
                lst.Add(paramBranch);
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // If the value converts to null, the end date stays at 9999-01-01, which in effect
                // means no upper limit.
                DateTime paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // For today or a later date, and when a cutoff time is supplied, the query
                    // stops at that moment instead of the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // For example, an end date of today with a cutoff of 14:30 ends the range
                        // at 14:30 today, whereas yesterday's date ends it at 23:59:59 yesterday.
                        paramEndDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the end date is widened to 23:59:59 of that day so the whole
                        // day is included; anything in the final second after 23:59:59 is not
                        // counted.
                        paramEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                SqlParameter paramBranch = new SqlParameter("@endDate", paramEndDate);
                lst.Add(paramBranch);
            }

           if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match, so a branch code also selects every
                // branch whose code starts with it.
                SqlParameter paramBranch = new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%");
                lst.Add(paramBranch);
            }

            // For example, item_no "6901" becomes "6901%" and matches "690123" as well as "6901"
            // itself.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                SqlParameter paramBranch = new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%");
                lst.Add(paramBranch);
            }

           if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
           {
               // The item class code gets the same prefix matching, so a parent class code also
               // selects the subclasses whose codes begin with it.
               SqlParameter paramBranch = new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%");
               lst.Add(paramBranch);
           }

           if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
           {
               // The main supplier code gets the same prefix matching against
               // t_bd_item_info.main_supcust.
               SqlParameter paramBranch = new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim() + "%");
               lst.Add(paramBranch);
           }

           // "ALL" means no filter on the sale method, so no parameter is added and the query must
           // treat a missing @sale_way as "all".
           if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim()!="ALL")
           {
               // No % is appended here, because the SQL compares item_sup_flag with an equals
               // sign, not like.
               SqlParameter paramBranch = new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim());
               lst.Add(paramBranch);
           }

            return lst;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        /// <summary>
        /// Runs the base export handling first, then replaces each row's profit_per with a ratio
        /// computed from that row's own amounts, so the SQL text in that field is overwritten.
        /// </summary>
        protected override void HandleExportDatas(List<RptWholesaleProfitItemSummaryDTO> lst)
        {
            base.HandleExportDatas(lst);

            //数字至保留2位;
            foreach (RptWholesaleProfitItemSummaryDTO item in lst)
            {
                // A zero or missing sub_amt gives 0 rather than a divide-by-zero error; a null
                // profit_amt with a nonzero sub_amt yields null, which the branch below turns into
                // 0.
                decimal? a=item.sub_amt == 0 || !item.sub_amt.HasValue ? 0 : item.profit_amt / item.sub_amt;
                decimal b = 0;
                if (a.HasValue)
                {
                    b = a.Value;
                }
                else
                {
                    b = 0;
                }
                // Formats as a percent with two decimals, e.g. profit 25 on sales 200 gives 0.125,
                // shown as "12.50%".
                item.profit_per = b.ToString("0.00%");
            }
        }

        //导出EXCEL，合计总计
        protected override void HandleExportSumDatas(RptWholesaleProfitItemSummaryDTO sum)
        {
            // Recomputes the total's ratio from the summed amounts rather than summing row ratios,
            // e.g. rows 10/100 and 30/100 give 40/200 = 20.00%, not 40%.
            decimal? a = sum.sub_amt == 0 || !sum.sub_amt.HasValue ? 0 : sum.profit_amt / sum.sub_amt;
            decimal b = 0;
            if (a.HasValue)
            {
                b = a.Value;
            }
            else
            {
                b = 0;
            }
          
            // In the custom format, % multiplies the value by 100 and inserts the current
            // culture's percent symbol; the decimal point follows the culture as well.
            sum.profit_per = b.ToString("0.00%");
        }
    }

    /// <summary>
    /// Row shape of the item profit report. Property names match the SQL aliases, the amounts are
    /// nullable, and profit_per is text because both the SQL and the export hooks supply it as a
    /// string.
    /// </summary>
    public class RptWholesaleProfitItemSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string supcust_name { get; set; }

        public string branch_name { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public string item_subno { get; set; }

        public decimal? real_qty { get; set; }

        /// <summary>
        /// Sales amount; it is the denominator of the profit ratio, and a zero or null value
        /// produces a ratio of 0.
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// Cost amount; the grid shows it only to users holding Normal or CostPrice price rights.
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        public decimal? profit_amt { get; set; }

        /// <summary>
        /// Holds the varchar ratio from SQL until the export hooks rewrite it as percent text.
        /// </summary>
        public string profit_per { get; set; }

        /// <summary>
        /// Like pro_code2 to pro_code6, it holds the code_name looked up for the item's code (type
        /// S1 for this one), not the raw code id.
        /// </summary>
        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

    }

    /// <summary>
    /// Grid-column rules for the item profit report, matching DealColumnsWithOperRights in the app
    /// service.
    /// </summary>
    public class RptWholesaleProfitItemSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Follows the same steps as the app service method: base rules, the supplier column by
        /// branch, then cost and profit placed after the highest order index. cols must also be
        /// non-empty here, because cols[0].flag is read.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            BranchService branchServ = new BranchService();
            OperService oper = new OperService();
            // The operator record is fetched before the id comparison, so it is loaded even for
            // the literal administrator id.
            t_sys_operator userInfo = oper.GetOperator(operId);
            // Same head-branch rule as the app service, but compared with the literal operator id
            // "1001" instead of GlobalVar.AdminId.
            string headBranch = operId == "1001" ? "0000" : userInfo.branch_no;
            //是否有主供应商
            t_sys_grid_column_setting _supcust_name = new t_sys_grid_column_setting
            {
                flag = "RptWholesaleProfitItemSummary",
                field = "supcust_name",
                title = "主供应商",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = "",
            };
            // The supplier column is added before the order scan, so its fixed index 22 can push
            // cost and profit to 23 and 24.
            if (headBranch == "0000" || branchServ.GetIsSupVisible(headBranch) == "1")
            {
                cols.Add(_supcust_name);
            }

            OperGrantService operGrantSev = new OperGrantService();

            //移动加权成本金额 head-branch,成本金额
            t_sys_grid_column_setting _avg_cost_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
                title = "成本金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = "",
            };
            t_sys_grid_column_setting _profit_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "profit_amt",
                title = "毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = "",
            };
            // Price rights decide below whether the cost and profit columns are added at all;
            // their positions are computed either way.
            List<PriceGrantType> priceRights = operGrantSev.GetPriceRights(operId);
            int? lastMaxOrder = 0;
            foreach (t_sys_grid_column_setting col in cols)
            {
                // A null orderIndex makes the lifted > comparison false, so such a column never
                // becomes the maximum.
                if (col.orderIndex > lastMaxOrder && col.orderIndex.HasValue && lastMaxOrder.HasValue)
                {
                    lastMaxOrder = col.orderIndex;
                }
            }
            _avg_cost_amt.orderIndex = (lastMaxOrder == null ? (int?)null : lastMaxOrder.GetValueOrDefault() + 1);
            _profit_amt.orderIndex = (lastMaxOrder == null ? (int?)null : lastMaxOrder.GetValueOrDefault() + 2);
            // A user holding both rights receives the pair once, because CostPrice is tested only
            // when Normal is absent.
            if (priceRights.Contains(PriceGrantType.Normal))
            {
                cols.Add(_avg_cost_amt);
                cols.Add(_profit_amt);
            }
            else if (priceRights.Contains(PriceGrantType.CostPrice))
            {
                cols.Add(_avg_cost_amt);
                cols.Add(_profit_amt);
            }
        }
    }

    #endregion


    #region 单据毛利统计表
    /// <summary>
    /// Gross profit by document, filtered by date range and branch prefix.
    /// </summary>
    public partial class RptWholesaleProfitSheetSummaryAppService : BaseReportAppService<RptWholesaleProfitSheetSummaryDTO>
    {

        /// <summary>
        /// Reads only the date range and branch; other conditions sent to this report do not
        /// produce parameters here.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new List<SqlParameter>();
            //根据页面条件设定参数

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime paramBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    paramBeginDate = beginDate.Value;
                }

                SqlParameter paramBranch = new SqlParameter("@beginDate", paramBeginDate);
                lst.Add(paramBranch);
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // A cutoff time takes effect only when the end date is today or later and the
                    // caller supplies one.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        paramEndDate = time.Value;
                    }
                    else
                    {
                        paramEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                SqlParameter paramBranch = new SqlParameter("@endDate", paramEndDate);
                lst.Add(paramBranch);
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch code becomes a prefix pattern, so "01" matches "01", "0101" and
                // "012".
                SqlParameter paramBranch = new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%");
                lst.Add(paramBranch);
            }

            return lst;
        }

    }

    public partial class RptWholesaleProfitSheetSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// Property names are matched to the report's result columns; the amounts are nullable so
        /// that empty sums stay null.
        /// </summary>
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string sheet_no { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? sub_amt { get; set; }

        public decimal? avg_cost_amt { get; set; }

        public decimal? profit_amt { get; set; }

    }
    #endregion

    #region 批发销售按金额排行统计
    /// <summary>
    /// Wholesale sales ranked by supplier amount, with a profit ratio column that exports as a
    /// percent.
    /// </summary>
    public partial class RptWholesaleRankingByAmtAppService : BaseReportAppService<RptWholesaleRankingByAmtDTO>
    {

        /// <summary>
        /// Builds the same date and branch parameters as the sheet summary and adds a supplier
        /// prefix.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new List<SqlParameter>();
            //根据页面条件设定参数

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime paramBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    paramBeginDate = beginDate.Value;
                }

                SqlParameter paramBranch = new SqlParameter("@beginDate", paramBeginDate);
                lst.Add(paramBranch);
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // For an end date before today the time argument is ignored, and the range
                    // runs through 23:59:59 of that day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        paramEndDate = time.Value;
                    }
                    else
                    {
                        paramEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                SqlParameter paramBranch = new SqlParameter("@endDate", paramEndDate);
                lst.Add(paramBranch);
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                SqlParameter paramBranch = new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%");
                lst.Add(paramBranch);
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The supplier code is trimmed and given a trailing %, so it selects every
                // supplier whose code starts with it.
                SqlParameter paramBranch = new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%");
                lst.Add(paramBranch);
            }

            return lst;
        }

        #region 导出
        /// <summary>
        /// Turns the SQL ratio string into a percent for export; decimal.Parse uses the current
        /// culture, so the string must match its decimal separator.
        /// </summary>
        private static Action<RptWholesaleRankingByAmtDTO> mgn = new Action<RptWholesaleRankingByAmtDTO>(p => p.profit_per = (decimal.Parse(p.profit_per)).ToString("p"));

        #endregion
    }

    #endregion

  
    #region 批发销售按数量排行统计
    /// <summary>
    /// Wholesale sales ranked by supplier quantity; totals and export formatting match the amount
    /// ranking.
    /// </summary>
    public partial class RptWholesaleRankingByNumAppService : BaseReportAppService<RptWholesaleRankingByNumDTO>
    {

        /// <summary>
        /// The parameter set is the same as for the amount ranking: dates, branch prefix and
        /// supplier prefix.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new List<SqlParameter>();
            //根据页面条件设定参数

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime paramBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    paramBeginDate = beginDate.Value;
                }

                SqlParameter paramBranch = new SqlParameter("@beginDate", paramBeginDate);
                lst.Add(paramBranch);
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // The result is the same as in the other reports: today or a later date with a
                    // time ends at that time, and otherwise the range ends at the close of the
                    // day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        paramEndDate = time.Value;
                    }
                    else
                    {
                        paramEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                SqlParameter paramBranch = new SqlParameter("@endDate", paramEndDate);
                lst.Add(paramBranch);
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                SqlParameter paramBranch = new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%");
                lst.Add(paramBranch);
            }


            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The trimmed supplier code is used as a prefix pattern in the same way as in the
                // amount ranking.
                SqlParameter paramBranch = new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%");
                lst.Add(paramBranch);
            }


            return lst;
        }

        #region 导出
        /// <summary>
        /// Same conversion as the amount ranking: the SQL ratio string becomes a percent, parsed
        /// with the current culture.
        /// </summary>
        private static Action<RptWholesaleRankingByNumDTO> mgp = new Action<RptWholesaleRankingByNumDTO>(p => p.profit_per = (decimal.Parse(p.profit_per)).ToString("p"));

        #endregion
    }

    #endregion

}
