using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Rpt;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Rpt
{
    /// <summary>
    /// Sales reports (Rpt) through their application services, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class RptReportTests
    {
        private readonly SqlStandIn _sql;

        public RptReportTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        private static Dictionary<string, JToken> Conditions(object values)
        {
            return JObject.FromObject(values).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        /// <summary>
        /// The slow-selling reports send one query built from the request's conditions: the store report pairs the
        /// non-warehouse branches with the filtered items, the warehouse report the warehouses (trade_type 5).
        /// </summary>
        [Fact]
        public void BadSaleReports_StoresAndWarehouses_SendConditionsAsParameters()
        {
            var conditions = new { beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001", item_no = "10", an_qty = "2" };
            List<RptBadsaleItemDTO> stores = null, warehouses = null;

            string storeLog = _sql.LogOf(() => stores = new RptBadsaleItemAppService()
                .Query(1, 20, null, true, Conditions(conditions), "1001", "0000", "0", false, "", null));
            string whLog = _sql.LogOf(() => warehouses = new RptBadSaleItemWhAppService()
                .Query(1, 20, null, true, Conditions(conditions), "1001", "0000", "0", false, "", null));

            Assert.Empty(stores);
            Assert.Empty(warehouses);
            string store = storeLog.Split('\n').Single(l => l.Contains("CROSS JOIN") && l.Contains("<= @an_qty"));
            Assert.Contains("WHERE trade_type <> '5'", store);
            Assert.Contains("AND branch_no LIKE @branch_no", store);
            Assert.Contains("a.item_no LIKE @item_no", store);
            Assert.Contains("@branch_no=N'0001%'", store);
            Assert.Contains("@branch_no1=N'0001'", store);
            Assert.Contains("@item_no=N'10%'", store);
            Assert.Contains("@an_qty=2", store);
            Assert.Contains("WHERE trade_type = '5'", whLog.Split('\n').Single(l => l.Contains("CROSS JOIN") && l.Contains("<= @an_qty")));
        }

        /// <summary>
        /// The item daily-variation report pages through its stored procedure (@summary 0, the requested row range)
        /// and takes the total and the totals row from the procedure's summary call (@summary 1).
        /// </summary>
        [Fact]
        public void ItemDailyVariation_QueryNew_PagesAndSumsThroughTheProcedure()
        {
            var conditions = Conditions(new { queryType = 2, season = "01", beginDate = "2024-01-01", endDate = "2024-01-31", brandGrant = "", clsGrant = "", item_no = "10" });
            EVMETOR.ESHOP5.Common.ResultResponse<RptItemDailyVariationAnalysisDTO> result = null;

            string log = _sql.LogOf(() => result = new RptItemDailyVariationAnalysisAppService()
                .QueryNew(21, 40, "item_no", false, conditions, "1001", "0000", "0", false, "", null));

            Assert.True(result.IsSuccess, result.Message);
            Assert.Empty(result.Rows);
            Assert.Equal(0, result.Total);
            string[] calls = log.Split('\n').Where(l => l.Contains("exec sp_item_daily_variation_rpt")).ToArray();
            Assert.Equal(2, calls.Length);
            Assert.Contains("@summary=0", calls[0]);
            Assert.Contains("@begin_index=21", calls[0]);
            Assert.Contains("@end_index=40", calls[0]);
            Assert.Contains("@orderBy=N'item_no DESC'", calls[0]);
            Assert.Contains("@queryType=2", calls[0]);
            Assert.Contains("@item_no=N'10%'", calls[0]);
            Assert.Contains("@summary=1", calls[1]);
        }

        /// <summary>
        /// A daily-variation request without the season and grant filters takes their defaults (season 00).
        /// </summary>
        [Fact]
        public void ItemDailyVariation_QueryNew_WithoutSeasonOrGrants_TakesTheDefaults()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptItemDailyVariationAnalysis", queryType = 1, beginDate = "2024-01-01", endDate = "2024-01-31" });
            GridResponseDTO<RptItemDailyVariationAnalysisDTO> grid = null;

            string log = _sql.LogOf(() => grid = new RptItemDailyVariationAnalysisController().QueryNew(data));

            Assert.True(grid.success, grid.message);
            Assert.Contains("@season=N'00'", log.Split('\n').First(l => l.Contains("exec sp_item_daily_variation_rpt")));
        }

        /// <summary>
        /// A daily-variation request without its query type is answered as a failure with the error, not thrown.
        /// </summary>
        [Fact]
        public void ItemDailyVariation_QueryNew_WithoutQueryType_AnswersSystemError()
        {
            var result = new RptItemDailyVariationAnalysisAppService()
                .QueryNew(1, 20, null, true, Conditions(new { beginDate = "2024-01-01" }), "1001", "0000", "0", false, "", null);

            Assert.False(result.IsSuccess);
            Assert.StartsWith("系统错误：", result.Message);
        }

        /// <summary>
        /// The daily stock/sales analysis by item sends its period and item filters as parameters.
        /// </summary>
        [Fact]
        public void DaysumAnalysisByItem_SendsConditionsAsParameters()
        {
            List<RptDaysumAnalysisDTO> rows = null;
            string log = _sql.LogOf(() => rows = new RptDaysumAnalysisGroupByItemAppService()
                .Query(1, 20, null, true, Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", item_no = "10" }), "1001", "0000", "0", false, "", null));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("from t_da_jxc_daysum where oper_date>=@beginDate"));
            Assert.Contains("AND t_bd_item_info.item_no like @item_no", query);
            Assert.Contains("@beginDate='2024-01-01 00:00:00.000'", query);
        }

        /// <summary>
        /// The monthly brand targets (a report) set each month's targets (time type 0) against that month's sales, for
        /// the month asked; without rows the grid answers which argument is missing.
        /// </summary>
        [Fact]
        public void BrandTargetsByMonth_Report_SetMonthlyTargetsAgainstTheMonthsSales()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptBrandTargetBrandMonth", year_month = "2024-01" });
            var controller = new RptBrandTargetBrandMonthController();
            GridResponseDTO<RptBrandTargetBrandMonthDTO> grid = null;

            string log = _sql.LogOf(() => grid = controller.Query(data));

            Assert.True(grid.success, grid.message);
            Assert.Empty(grid.rows);
            string page = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER(ORDER BY code_id)"));
            Assert.Contains("group by i.item_brand,left(d.oper_date,7)", page);
            Assert.Contains("t.time_type='0'", page);
            Assert.Contains("and t.year_month like @year_month", page);
            Assert.Contains("@year_month=N'2024-01'", page);
            var missing = controller.Query(JObject.FromObject(new { page = 1, gridFlag = "RptBrandTargetBrandMonth" }));
            Assert.Equal(string.Format(Message.ArgNull, "rows"), missing.message);
        }

        /// <summary>
        /// The monthly stock-flow report by item sums the month's rows of t_da_jxc_month per branch and item, filtered as asked.
        /// </summary>
        [Fact]
        public void MonthJxcByItem_Report_SumsTheMonthsStockFlow()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptMonthJXCAnalysis", month = "202401", branch_no = "0001", season_id = "02" });
            GridResponseDTO<RptMonthJXCAnalysisDTO> grid = null;

            string log = _sql.LogOf(() => grid = new RptMonthJXCAnalysisController().Query(data));

            Assert.True(grid.success, grid.message);
            Assert.Empty(grid.rows);
            string page = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER(ORDER BY item_no)"));
            Assert.Contains("FROM t_da_jxc_month a, t_bd_item_info b, t_bd_branch_info", page);
            Assert.Contains("AND a.oper_date = @month AND a.branch_no like @branch_no AND b.season_no = @season_id", page);
            Assert.Contains("@month=N'202401'", page);
            Assert.Contains("@branch_no=N'0001%'", page);
            Assert.Contains("@season_id=N'02'", page);
        }

        /// <summary>
        /// The ABC analysis by amount reads the rows its procedure ranked by amount (type 1) for the operator, filtered
        /// as asked.
        /// </summary>
        [Fact]
        public void AbcByAmount_ReadsTheOperatorsAmountRanking()
        {
            List<RptABCSaleSummaryAmtDTO> rows = null;

            string log = _sql.LogOf(() => rows = new RptABCSaleSummaryAmtAppService()
                .Query(1, 20, null, true, Conditions(new { item_clsno = "01" }), "1002", "0001", "0", false, "", null));

            Assert.Empty(rows);
            string page = log.Split('\n').Single(l => l.Contains("from RptABCSaleSummary WHERE"));
            Assert.Contains("rpttype='1' and oper_id='1002'", page);
            Assert.Contains("AND item_clsno like @item_clsno", page);
            Assert.Contains("@item_clsno=N'01%'", page);
        }

        /// <summary>
        /// The stock and sales summary by item adds up, per store and item, the period's barcode receipts and sales and
        /// the current barcode stock, with each condition bound, and returns the grid.
        /// </summary>
        [Fact]
        public void SkuSummaryByItem_AddsUpTheBarcodeMovementsOfEachItem()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptSKUAnalysisSummaryItem", beginDate = "2024-01-01", endDate = "2024-01-31", item_clsno = "01" });
            GridResponseDTO<RptSKUAnalysisSummaryDTO> res = null;

            string log = _sql.LogOf(() => res = new RptSKUAnalysisSummaryItemController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string page = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER"));
            Assert.Contains("FROM t_da_jxc_daysum_barcode m", page);
            Assert.Contains("AND m.branch_no LIKE @branch_no AND info.item_clsno LIKE @item_clsno", page);
            Assert.Contains(") t GROUP BY branch_no, branch_name, item_no", page);
            Assert.Contains("@branch_no=N'%'", page);
            Assert.Contains("@item_clsno=N'01%'", page);
        }

        /// <summary>
        /// The new items' sales by warehouse price the items at the login store, which is sent as a parameter.
        /// </summary>
        [Fact]
        public void NewItemSalesByWarehouse_PricesAtTheLoginStoreAsAParameter()
        {
            ReportSumDTO<RptNewItemSaleWhSummaryDTO> sum = null;

            string log = _sql.LogOf(() => new RptNewItemSaleWhSummaryAppService()
                .CreateReportMapping(Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31" }), "1001", "00'1", "0", false, "", out sum));

            Assert.Equal(0, sum.total);
            string rows = log.Split('\n').First(l => l.Contains("WITH det AS("));
            Assert.Contains("dbo.fn_get_sale_price(A.item_no,@login_branch_no)", rows);
            Assert.Contains("@login_branch_no=N'00''1'", rows);
        }

        /// <summary>
        /// The yearly sales by item (a group report) maps its lines and year subtotals from the request's conditions
        /// when the totals are made, then pages the grid through that mapping with the totals row as its footer.
        /// </summary>
        [Fact]
        public void YearSalesByItem_GroupReport_MapsTheGroupsThenReturnsTheGrid()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptYearSalesAnalysisItem", beginDate = "2024-01-01", endDate = "2024-12-31", item_no = "10" });
            var controller = new RptYearSalesAnalysisItemController();
            QueryOneResponseDTO<bool> made = null;
            GridResponseDTO<RptYearSalesAnalysisItemDTO> grid = null;

            string log = _sql.LogOf(() => { made = controller.CreateReportSum(data); grid = controller.Query(data); });

            Assert.True(made.success, made.message);
            Assert.True(grid.success, grid.message);
            Assert.Empty(grid.rows);
            Assert.Equal(0, grid.total);
            Assert.Equal(0, grid.footer.Single().level);
            string[] lines = log.Split('\n');
            string mapping = lines.Single(l => l.Contains("AS rn,year_no FROM det"));
            Assert.Contains("a.item_no LIKE @item_no", mapping);
            Assert.Contains("@item_no=N'10%'", mapping);
            Assert.Contains(lines, l => l.Contains("GROUP BY year_no") && l.Contains("iif(SUM(sale_amt)=0,0,SUM(avg_profit_amt)/SUM(sale_amt)) AS profit_rate"));
        }

        /// <summary>
        /// Today's sales (a phone report) covers the requested day, one day long, for the chosen store prefix, and
        /// pages by sales amount, largest first.
        /// </summary>
        [Fact]
        public void TodaySales_PhoneReport_CoversTheRequestedDay()
        {
            var data = JObject.FromObject(new { date = "2024-01-31", branch_no = "0001", pageIndex = 2, pageSize = 10 });
            QueryListResponseDTO<MRptTodaySalesDTO> res = null;

            string log = _sql.LogOf(() => res = new MRptTodaySalesController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.data);
            string page = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER(ORDER BY sale_amt desc)"));
            Assert.Contains("@begin_date=N'2024-01-31'", page);
            Assert.Contains("@end_date=N'2024-02-01'", page);
            Assert.Contains("@branch_no=N'0001%'", page);
            Assert.Contains("@__beginPosition=11", page);
        }

        /// <summary>
        /// The sales quantity chart sums each item's quantity over the period for the chosen store, leaving out
        /// items that sold nothing when asked to.
        /// </summary>
        [Fact]
        public void SaleQtyChart_SumsByItemForTheConditions()
        {
            var data = JObject.FromObject(new { beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001", noZero = true });
            QueryListResponseDTO<BaseChartWithNotCategoryDecDTO> res = null;

            string log = _sql.LogOf(() => res = new ChartSaleQtyAnalysisController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.data);
            string query = log.Split('\n').Single(l => l.Contains("group by t_bd_item_info.item_name"));
            Assert.Contains("AND t_da_jxc_daysum.branch_no like @branch_no", query);
            Assert.Contains("having(SUM(", query);
            Assert.Contains("@branch_no=N'0001%'", query);
        }

        /// <summary>
        /// The member payment chart filters the items and stores it is asked to and binds each such condition.
        /// </summary>
        [Fact]
        public void VipSaleAmtChart_BindsTheItemAndStoreConditions()
        {
            var data = JObject.FromObject(new { beginDate = "2024-01-01", endDate = "2024-01-31", item_clsno = "01", divOrganizationType = "1" });
            QueryListResponseDTO<BaseChartWithNotCategoryDecDTO> res = null;

            string log = _sql.LogOf(() => res = new ChartVipSaleRateAmtAnalysisController().Query(data));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Single(l => l.Contains("group by t_rm_vip_type.type_name"));
            Assert.Contains("@item_clsno=N'01%'", query);
            Assert.Contains("@divOrganizationType=N'1'", query);
        }

        /// <summary>
        /// The sales analysis answers the code's own message for a missing or an unknown report type and queries nothing.
        /// </summary>
        [Fact]
        public void SalesAnalysis_WithoutOrWithAnUnknownType_AnswersTheMessage()
        {
            QueryListResponseDTO<BaseChartWithNotCategoryDecDTO> missing = null, unknown = null;

            string log = _sql.LogOf(() =>
            {
                missing = new MRptAnalysisController().Query(JObject.FromObject(new { beginDate = "2024-01-01" }));
                unknown = new MRptAnalysisController().Query(JObject.FromObject(new { RptType = "4", beginDate = "2024-01-01" }));
            });

            Assert.False(missing.success);
            Assert.Equal(string.Format(Message.ArgNull, "RptType"), missing.message);
            Assert.False(unknown.success);
            Assert.Equal("未知报表类型!", unknown.message);
            Assert.DoesNotContain("t_da_jxc_daysum", log);
        }

        /// <summary>
        /// The category sales analysis (type 2) charts the top-level categories, the two-character ones the items roll
        /// up to.
        /// </summary>
        [Fact]
        public void CategorySalesAnalysis_ChartsOnlyTheTopLevelCategories()
        {
            QueryListResponseDTO<BaseChartWithNotCategoryDecDTO> res = null;

            string log = _sql.LogOf(() => res = new MRptAnalysisController().Query(JObject.FromObject(new { RptType = "2", beginDate = "2024-01-01", endDate = "2024-01-31" })));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Single(l => l.Contains("group by t_bd_item_cls.item_clsname"));
            Assert.Contains("len(t_bd_item_cls.item_clsno)=2", query);
        }

        /// <summary>
        /// Filter fields that the page sends cleared (JSON null) are left out: the region, store-brand, monthly store and
        /// daily item reports run instead of failing on the null.
        /// </summary>
        [Fact]
        public void SalesReports_ClearedFilters_AreLeftOut()
        {
            var conditions = Conditions(new { beginDate = (string)null, endDate = "2024-01-31", month = (string)null, branch_no = (string)null, branch_area = (string)null, item_brand = (string)null, item_no = (string)null });
            List<RptAreaSaleQueryDayDTO> area = null;
            List<RptBranchSaleSummaryBrandDTO> brand = null;
            List<RptMonthJXCBranchSumAnalysisDTO> month = null;
            List<RptDaysumAnalysisDTO> daysum = null;

            string log = _sql.LogOf(() =>
            {
                area = new RptAreaSaleQueryDayAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
                brand = new RptBranchSaleSummaryBrandAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
                month = new RptMonthJXCBranchSumAnalysisAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
                daysum = new RptDaysumAnalysisGroupByItemAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
            });

            Assert.Empty(area);
            Assert.Empty(brand);
            Assert.Empty(month);
            Assert.Empty(daysum);
            Assert.DoesNotContain("@branch_no", log);
            Assert.DoesNotContain("@branch_area", log);
            Assert.Contains("@beginDate='1900-01-01 00:00:00.000'", log);
        }

        /// <summary>
        /// The daily analysis by item limits every part it adds up (the period, the opening day, the gifts and the
        /// closing stock) to the chosen store.
        /// </summary>
        [Fact]
        public void DaysumAnalysisByItem_ChosenStore_LimitsEveryPart()
        {
            string log = _sql.LogOf(() => new RptDaysumAnalysisGroupByItemAppService()
                .Query(1, 20, null, true, Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001" }), "1001", "0000", "0", false, "", null));

            string query = log.Split('\n').Single(l => l.Contains("from t_da_jxc_daysum where oper_date>=@beginDate"));
            Assert.Equal(4, query.Split(new[] { "and branch_no like @branch_no" }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("@branch_no=N'0001%'", query);
        }

        /// <summary>
        /// An end date without a time of day takes in the whole of that day in the salesmen's payment totals and detail.
        /// </summary>
        [Fact]
        public void SaleManPayWay_EndDateWithoutTime_TakesInTheWholeDay()
        {
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31" });

            string log = _sql.LogOf(() =>
            {
                new RptSaleManPayWaySumAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
                new RptItemSaleManWayDetailAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
            });

            string[] calls = log.Split('\n').Where(l => l.Contains("a.oper_date <= @endDate")).ToArray();
            Assert.Equal(2, calls.Length);
            Assert.All(calls, c => Assert.Contains("@endDate='2024-01-31 23:59:59.997'", c));
        }

        /// <summary>
        /// The delivery staff summary takes each sheet's amount once, however many lines the sheet has, before it
        /// adds up the amounts and the commission.
        /// </summary>
        [Fact]
        public void DeliveryStaffSummary_TakesEachSheetAmountOnce()
        {
            string log = _sql.LogOf(() => new RptDeliveryStaffSummaryItemAppService()
                .Query(1, 20, null, true, Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31" }), "1001", "0000", "0", false, "", null));

            string query = log.Split('\n').Single(l => l.Contains("t_wm_sheet_master m"));
            Assert.Contains("MAX(m.sheet_amt) AS sheet_amt", query);
            Assert.Contains("GROUP BY m.sheet_no,", query);
            Assert.Contains("SUM(s.sheet_amt)*s.return_rate AS total_price", query);
        }

        /// <summary>
        /// The sales and stock analyses treat a cleared (JSON null) filter as no filter: the report is answered, the
        /// filter sent empty.
        /// </summary>
        [Fact]
        public void SalesAndStockAnalyses_ClearedFilter_IsSentEmpty()
        {
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", item_no = (string)null, branch_no = "0001" });

            string log = _sql.LogOf(() =>
            {
                new RptSalesAndStockAnalysisGoodsAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
                new RptSalesAndStockAnalysisBarcodeAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
                new RptSalesAndStockAnalysisBrandAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
                new RptSalesAndStockAnalysisClassAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
            });

            string[] calls = log.Split('\n').Where(l => l.Contains("exec pr_rpt_sales_stock_anaylsis")).ToArray();
            Assert.Equal(4, calls.Length);
            Assert.All(calls, c => Assert.Contains("@item_no=N''", c));
            Assert.All(calls, c => Assert.Contains("@branch_no=N'0001%'", c));
        }

        /// <summary>
        /// The stock price-band reports answer a request whose filters and price split are cleared (JSON null), for the
        /// page and for the totals, and send them as NULL.
        /// </summary>
        [Fact]
        public void StockPriceBands_ClearedFilters_AreSentAsNull()
        {
            var conditions = Conditions(new { split_saleprice = (decimal?)null, item_clsno = (string)null });
            ReportSumDTO<RptStockPriceBrandDTO> sum = null;

            string log = _sql.LogOf(() =>
            {
                new RptStockPriceBrandAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
                sum = new RptStockPriceBrandAppService().CreateReportSum(conditions, "1001", "0000", "0", false, "");
                new RptStockPriceClassAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
                new RptStockPriceItemAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
            });

            Assert.Equal(0, sum.total);
            string[] calls = log.Split('\n').Where(l => l.Contains("exec pr_rpt_stock_price_analysis")).ToArray();
            Assert.Equal(4, calls.Length);
            Assert.All(calls, c => Assert.Contains("@split_saleprice=NULL", c));
            Assert.All(calls, c => Assert.Contains("@item_clsno=NULL", c));
        }

        /// <summary>
        /// The sale price-band reports (retail and wholesale) hand their procedure the requested row range.
        /// </summary>
        [Fact]
        public void SalePriceBands_Query_PassTheRequestedRowRange()
        {
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", split_saleprice = 10 });

            string log = _sql.LogOf(() =>
            {
                new RptSalePriceBrandAppService().Query(21, 40, null, true, conditions, "1001", "0000", "0", false, "", null);
                new RptSalePriceClassAppService().Query(21, 40, null, true, conditions, "1001", "0000", "0", false, "", null);
                new RptSalePriceItemAppService().Query(21, 40, null, true, conditions, "1001", "0000", "0", false, "", null);
                new RptWhSalePriceBrandAppService().Query(21, 40, null, true, conditions, "1001", "0000", "0", false, "", null);
                new RptWhSalePriceClassAppService().Query(21, 40, null, true, conditions, "1001", "0000", "0", false, "", null);
                new RptWhSalePriceItemAppService().Query(21, 40, null, true, conditions, "1001", "0000", "0", false, "", null);
            });

            string[] calls = log.Split('\n').Where(l => l.Contains("prcspt_analyse") && l.Contains("@beginPosition=")).ToArray();
            Assert.Equal(6, calls.Length);
            Assert.All(calls, c => Assert.Contains("@beginPosition=N'21'", c));
            Assert.All(calls, c => Assert.Contains("@endPosition=N'40'", c));
        }

        /// <summary>
        /// The daily sales by store prepares the month the user chose (create_month), the one its query then reads.
        /// </summary>
        [Fact]
        public void SalesDayByBranch_Create_PreparesTheChosenMonth()
        {
            string log = _sql.LogOf(() => new RptSalesDayAnalysisBranchAppService()
                .create(Conditions(new { create_month = "2024-01" }), "1001", "0000", "0", false, "", System.DateTime.Now));

            Assert.Contains("@create_month=N'2024-01'", log.Split('\n').Single(l => l.Contains("exec sp_RptSalesDayAnalysis")));
        }
    

        /// <summary>
        /// For a store of trade type 1 the supplier rankings credit each sale once: to the store's price-row supplier
        /// when the item has a price row at that store, else to the item's main supplier, and keep both halves whole.
        /// </summary>
        [Fact]
        public void SupplierRankings_TradeType1_CreditEachSaleOnce()
        {
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", top = "10", sorttype = "1" });

            string log = _sql.LogOf(() =>
            {
                new RptSupplierSaleRankingSumAppService().Query(1, 20, null, true, conditions, "1001", "0001", "1", false, "", null);
                new RptSupplierSaleRankingTopAppService().Query(1, 20, null, true, conditions, "1001", "0001", "1", false, "", null);
            });

            string[] pages = log.Split('\n').Where(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("t_pc_branch_price")).ToArray();
            Assert.Equal(2, pages.Length);
            Assert.All(pages, p => Assert.Contains("union all", p));
            Assert.All(pages, p => Assert.Contains("NOT EXISTS(select 1 from t_pc_branch_price P where P.item_no = A.item_no and P.branch_no = left(A.branch_no,4))", p));
            Assert.All(pages, p => Assert.Contains("p.branch_no = left(A.branch_no,4)", p));
            Assert.Contains("SELECT P.supcust_no AS main_supcust", pages[0]);
        }
    }
}
