using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Rtm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Rtm
{
    /// <summary>
    /// Retail (Rtm) reports and sheets through their application services, against the SQL Server stand-in (an empty
    /// database).
    /// </summary>
    [Collection("sql")]
    public class RtmReportTests
    {
        private readonly SqlStandIn _sql;

        public RtmReportTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        private static Dictionary<string, JToken> Conditions(object values)
        {
            return JObject.FromObject(values).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        /// <summary>
        /// An operator with no granted branch sees nothing in the sales analysis by top class: the totals are not
        /// asked for and the report's query matches no rows. The administrator is not limited to any branch.
        /// </summary>
        [Fact]
        public void SaleAnalysisByTopClass_LimitsOperatorsWithoutGrantedBranchesButNotTheAdministrator()
        {
            List<RptSaleAnalysisClassDTO> rows = null;
            string Query(string operId) => _sql.LogOf(() => rows = new RptSaleAnalysisTopClassAppService()
                .Query(1, 20, null, true, Conditions(new { beginDate = "2024-01-01" }), operId, "0000", "0", false, "", null));

            string oper = Query("1002");
            Assert.Empty(rows);
            Assert.DoesNotContain("SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt", oper);
            Assert.Contains("WHERE 1 = 2", oper.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("LEFT(b.item_clsno, 2) AS item_clsno")));

            string admin = Query("1001");
            string query = admin.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("LEFT(b.item_clsno, 2) AS item_clsno"));
            Assert.DoesNotContain("1 = 2", query);
            Assert.Contains("a.oper_date >= @sa_begin_date", query);
            Assert.Contains("@sa_begin_date=", query);
        }

        /// <summary>
        /// The sales and stock summary (a report) counts head-office stock under the login's head office and store
        /// stock under its stores; with none in the database the store stock matches no store instead of breaking the
        /// query.
        /// </summary>
        [Fact]
        public void SaleStockSummary_HeadOfficeLogin_SplitsHeadOfficeAndStoreStock()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptSaleStockSummary", beginDate = "2024-01-01", endDate = "2024-01-31", item_no = "10" });
            GridResponseDTO<RptSaleStockSummaryDTO> grid = null;

            string log = _sql.LogOf(() => grid = new RptSaleStockSummaryController().Query(data));

            Assert.True(grid.success, grid.message);
            Assert.Empty(grid.rows);
            string query = log.Split('\n').Single(l => l.Contains("hq_stock_qty") && l.Contains("ROW_NUMBER"));
            Assert.Contains("WHERE branch_no LIKE '0000%'", query);
            Assert.Contains("WHERE LEFT(branch_no, 4) IN ('')", query);
            Assert.Contains("@item_no=N'%10%'", query);
        }

        /// <summary>
        /// The unusual-sale report sums each ticket of the period; without a warning range set, no ticket is
        /// singled out by amount.
        /// </summary>
        [Fact]
        public void UnusualSaleFlow_WithoutWarningRange_ListsTicketsOfThePeriod()
        {
            var service = new RptUnusualSaleFlowService();
            List<RptUnusualSaleFlowDTO> rows = null;

            string log = _sql.LogOf(() => rows = service
                .Query(1, 20, null, true, Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001" }), "1001", "0000", "0", false, "", null));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("a.flow_no, MIN(a.oper_date)"));
            Assert.Contains("GROUP BY LEFT(a.branch_no, 4), a.flow_no", query);
            Assert.Contains("AND a.branch_no LIKE @branch_no", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.DoesNotContain("@min_amt", query);
            var config = JObject.FromObject(service.GetSystemConfig());
            Assert.Equal(JTokenType.Null, config["min"].Type);
        }

        /// <summary>
        /// Setting the ticket warning range stores both bounds as system settings.
        /// </summary>
        [Fact]
        public void UnusualSaleFlow_SetWarningRange_StoresBothBounds()
        {
            string log = _sql.LogOf(() => Assert.True(new RptUnusualSaleFlowService().SetSystemConfig(100m, 500m)));

            string[] inserts = log.Split('\n').Where(l => l.Contains("INSERT [dbo].[t_sys_system]") && l.Contains("unusual_sale_")).ToArray();
            Assert.Equal(2, inserts.Length);
            Assert.Contains("N'unusual_sale_min_amt'", inserts[0]);
            Assert.Contains("N'100'", inserts[0]);
            Assert.Contains("N'unusual_sale_max_amt'", inserts[1]);
            Assert.Contains("N'500'", inserts[1]);
        }

        /// <summary>
        /// The sales analysis by branch class limits an ordinary operator at a store to that store, but not the
        /// administrator.
        /// </summary>
        [Fact]
        public void SaleAnalysisByBranchClass_LimitsOperatorsButNotTheAdministrator()
        {
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31" });
            ReportSumDTO<RptSaleAnalysisClassLDTO> sum;

            string admin = _sql.LogOf(() => new RptSaleAnalysisClassLAppService().CreateReportMapping(conditions, "1001", "0001", "0", false, "", out sum));
            string oper = _sql.LogOf(() => new RptSaleAnalysisClassLAppService().CreateReportMapping(conditions, "1002", "0001", "0", false, "", out sum));

            Assert.DoesNotContain("left(t_rm_daysum.branch_no,4)=", admin);
            Assert.Contains("left(t_rm_daysum.branch_no,4)='0001'", oper);
        }

        /// <summary>
        /// Saving a new expense (AO) sheet numbers it for the operator's branch, totals its fees and inserts master
        /// and fee lines in one transaction.
        /// </summary>
        [Fact]
        public void ExpenseSheet_SaveNew_InsertsMasterAndLinesInOneTransaction()
        {
            var master = new AOMasterDTO { branch_no = "0001", pay_way = "RMB", inout_flag = 1 };
            var lines = new List<AODetailDTO>
            {
                new AODetailDTO { row_id = 1, fee_code = "01", fee_amount = 12.5m },
                new AODetailDTO { row_id = 2, fee_code = "02", fee_amount = 7.5m }
            };
            string err = null;
            AOMasterDTO saved = null;

            string log = _sql.LogOf(() => saved = new AOAppService().SaveSheet(master, lines, null, null, null, "1001", "test", "0001", "一店", ref err));

            Assert.True(saved != null, err);
            Assert.StartsWith("AO0001" + DateTime.Now.ToString("yyMMdd"), saved.sheet_no);
            string[] sql = log.Split('\n');
            int begin = Array.FindIndex(sql, l => l.Contains("BEGIN TRANSACTION"));
            int insertMaster = Array.FindIndex(sql, l => l.Contains("INSERT [dbo].[t_fm_cash_master]"));
            int firstLine = Array.FindIndex(sql, l => l.Contains("INSERT [dbo].[t_fm_cash_detail]"));
            int lastLine = Array.FindLastIndex(sql, l => l.Contains("INSERT [dbo].[t_fm_cash_detail]"));
            int commit = Array.FindIndex(sql, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < insertMaster && insertMaster < commit && begin < firstLine && firstLine < lastLine && lastLine < commit, log);
        }

        /// <summary>
        /// Approving a payment-in (JK) sheet the database doesn't hold is refused with the sheet's number.
        /// </summary>
        [Fact]
        public void PayInSheet_ApproveUnknown_IsRefused()
        {
            string err = null;
            JKMasterDTO approved = null;

            string log = _sql.LogOf(() => approved = new JKAppService().ApproveSheet(new JKMasterDTO { sheet_no = "JK000124010001" },
                new List<JKDetailDTO>(), "1001", "test", "0001", "一店", ref err));

            Assert.Null(approved);
            Assert.Equal("单据JK000124010001不存在", err);
            Assert.DoesNotContain("UPDATE [dbo].[t_rm_payin_master]", log);
        }

        /// <summary>
        /// The sale flow (a group report) maps its lines under sell-way subtotals from the request's conditions when
        /// the totals are made, then pages the grid through that mapping.
        /// </summary>
        [Fact]
        public void SaleFlow_GroupReport_MapsSellWaySubtotalsThenReturnsTheGrid()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptSaleFlow", beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001" });
            var controller = new RptSaleFlowController();
            QueryOneResponseDTO<bool> made = null;
            GridResponseDTO<RptSaleFlowDTO> grid = null;

            string log = _sql.LogOf(() => { made = controller.CreateReportSum(data); grid = controller.Query(data); });

            Assert.True(made.success, made.message);
            Assert.True(grid.success, grid.message);
            Assert.Empty(grid.rows);
            Assert.Single(grid.footer);
            string[] lines = log.Split('\n');
            string mapping = lines.Single(l => l.Contains("ROW_NUMBER() OVER(ORDER BY sell_way desc) AS rn,sell_way FROM det"));
            Assert.Contains("AND a.branch_no LIKE @branch_no", mapping);
            Assert.Contains("@branch_no=N'0001%'", mapping);
            Assert.Contains(lines, l => l.Contains("GROUP BY sell_way"));
        }

        /// <summary>
        /// The sales by hour report makes its totals through its own procedure batch (a temporary table per call), not
        /// wrapped in the base's totals query.
        /// </summary>
        [Fact]
        public void SaleByHour_Totals_RunTheReportsOwnProcedureBatch()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptTimeSale", beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001" });
            QueryOneResponseDTO<bool> made = null;

            string log = _sql.LogOf(() => made = new RptTimeSaleController().CreateReportSum(data));

            Assert.True(made.success, made.message);
            Assert.DoesNotContain("WITH det AS", log);
            Assert.Contains(log.Split('\n'), l => l.Contains("EXEC pr_get_sale_forhour @beginDate,@endDate,@branch_no") && l.Contains("@branch_no=N'0001%'"));
        }

        /// <summary>
        /// The sales by hour page over an empty database: no rows, one footer of totals and a count of 0, each read
        /// from its own result set of the report's temp-table batch.
        /// </summary>
        [Fact]
        public void SaleByHour_Query_AnswersPageFooterAndCount()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptTimeSale", beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001" });

            var page = new RptTimeSaleController().Query(data);

            Assert.True(page.success, page.message);
            Assert.Empty(page.rows);
            Assert.Single(page.footer);
            Assert.Equal(0, page.total);
        }

        /// <summary>
        /// The profit analysis by top class (grouped by store) takes the ungrouped report's query, with its period as
        /// parameters.
        /// </summary>
        [Fact]
        public void ProfitByTopClass_TakesTheUngroupedQueryWithItsPeriod()
        {
            ReportSumDTO<RptProfitAnalysisTotalClassDTO> sum;

            string log = _sql.LogOf(() => new RptProfitAnalysisTotalClassAppService()
                .CreateReportMapping(Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31" }), "1001", "0000", "0", false, "", out sum));

            string mapping = log.Split('\n').Single(l => l.Contains("AS rn,branch_no FROM det"));
            Assert.Contains("LEFT(b.item_clsno,2)", mapping);
            Assert.Contains("AND a.oper_date >= @beginDate AND a.oper_date <= @endDate", mapping);
            Assert.Contains("@beginDate=N'2024-01-01'", mapping);
        }

        /// <summary>
        /// The profit by store (a report) reads the day sums of till sales and filters them by the request's store
        /// and sales mode, sent as parameters.
        /// </summary>
        [Fact]
        public void ProfitByStore_Grid_FiltersTheDaySumsByTheConditions()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptProfitAnalysisBranchNoGroup", branch_no = "0001", sale_way = "C" });
            GridResponseDTO<RptProfitAnalysisBranchDTO> grid = null;

            string log = _sql.LogOf(() => grid = new RptProfitAnalysisBranchNoGroupController().Query(data));

            Assert.True(grid.success, grid.message);
            Assert.Empty(grid.rows);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("t_da_jxc_daysum a"));
            Assert.Contains("e.branch_no LIKE @branch_no", query);
            Assert.Contains("b.item_sup_flag = @sale_way", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.Contains("@sale_way=N'C'", query);
        }

        /// <summary>
        /// The brand sales by middle class read the brand and class query at the four-character class level.
        /// </summary>
        [Fact]
        public void BrandSalesByMidClass_TakeTheFourCharacterClass()
        {
            ReportSumDTO<RptBrandSaleAnalysisBrandClassMDTO> sum;

            string log = _sql.LogOf(() => new RptBrandSaleAnalysisBrandClassMAppService()
                .CreateReportMapping(Conditions(new { beginDate = "2024-01-01" }), "1001", "0000", "0", false, "", out sum));

            string mapping = log.Split('\n').Single(l => l.Contains("AS rn,item_brand FROM det"));
            Assert.Contains("left(t_bd_item_info.item_clsno,4)", mapping);
            Assert.Contains("Len(t_bd_item_cls.item_clsno)>=4", mapping);
        }

        /// <summary>
        /// The horizontal sales-and-stock grid hands the request's conditions and the login's branch grant to its
        /// stored procedure and returns the table with its row count; without rows it answers which argument is
        /// missing.
        /// </summary>
        [Fact]
        public void SaleAndStockHorizontal_Grid_CallsItsProcedureWithTheConditions()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptSaleSummaryAndStockHorizontal", beginDate = "2024-01-01", endDate = "2024-01-31", item_no = "10" });
            object res = null;

            string log = _sql.LogOf(() => res = new RptSaleSummaryAndStockHorizontalController().Query(data));

            Assert.Equal(0, (int)JObject.FromObject(res)["total"]);
            string call = log.Split('\n').Single(l => l.Contains("pr_sale_stock_special_barcodehorizontal"));
            Assert.Contains("@item_no=N'10%'", call);
            Assert.Contains("@beginDate=N'2024-01-01'", call);
            Assert.Contains("@grantBranch=N''", call);
            var missing = (GridResponseDTO<object>)new RptSaleSummaryAndStockHorizontalController().Query(JObject.FromObject(new { page = 1, gridFlag = "RptSaleSummaryAndStockHorizontal" }));
            Assert.False(missing.success);
            Assert.Equal(string.Format(Message.ArgNull, "rows"), missing.message);
        }

        /// <summary>
        /// A ticket warning range whose upper bound is below its lower bound is refused with the range, and nothing
        /// is stored.
        /// </summary>
        [Fact]
        public void UnusualSaleFlow_SetWarningRangeUpsideDown_IsRefused()
        {
            QueryOneResponseDTO<string> res = null;

            string log = _sql.LogOf(() => res = new RptUnusualSaleFlowController().SetSystemCustomConfig(JObject.FromObject(new { min = 500, max = 100 })));

            Assert.False(res.success);
            Assert.Equal(string.Format(Message.ArgOutOfRange, "500-100"), res.message);
            Assert.DoesNotContain("t_sys_system", log);
        }

        /// <summary>
        /// The salesman commissions by brand and their sums per salesman (controllers) take the sale flow's brand rate,
        /// with the request's conditions bound.
        /// </summary>
        [Fact]
        public void SalemanCommissionsByBrand_TakeTheFlowsBrandRate()
        {
            JObject Data(string gridFlag) => JObject.FromObject(new { rows = 20, page = 1, gridFlag, beginDate = "2024-01-01", sale_man = "07", item_brand = "B1" });
            GridResponseDTO<RptSalemanCommissionsBrandDTO> brand = null;
            GridResponseDTO<RptSalemanCommissionsBrandSumDTO> sum = null;

            string log = _sql.LogOf(() => brand = new RptSalemanCommissionsBrandController().Query(Data("RptSalemanCommissionsBrand")));
            string sums = _sql.LogOf(() => sum = new RptSalemanCommissionsBrandSumController().Query(Data("RptSalemanCommissionsBrandSum")));

            Assert.True(brand.success, brand.message);
            Assert.True(sum.success, sum.message);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("t_rm_saleflow a"));
            Assert.Contains("isnull(a.brand_rate,0)) as dpfm_amt", query);
            Assert.Contains("b.item_brand,brand.item_brandname", query);
            Assert.Contains("@sale_man=N'07%'", query);
            Assert.Contains("@item_brand=N'B1%'", query);
            string sumQuery = sums.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("t_rm_saleflow a"));
            Assert.Contains("GROUP BY br.branch_no,a.sale_man,sm.sale_name,br.branch_name", sumQuery);
            Assert.Contains("AND a.sale_man LIKE @sale_man", sumQuery);
        }

        /// <summary>
        /// The salesman profit (controller) reads the salesmen's day sums by store and warehouse; a store's operator
        /// sees his store.
        /// </summary>
        [Fact]
        public void SalemanProfit_ReadsTheSalesmensDaySums()
        {
            TestSession.LogIn("2001", "0001");
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptSalemanProfit", beginDate = "2024-01-01", sale_man = "07" });
            GridResponseDTO<RptSalemanProfitDTO> grid = null;

            string log = _sql.LogOf(() => grid = new RptSalemanProfitController().Query(data));

            Assert.True(grid.success, grid.message);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("t_da_saleman_daysum a"));
            Assert.Contains("a.branch_no AS ck_branch_no", query);
            Assert.Contains("a.sale_id LIKE @sale_id", query);
            Assert.Contains("@sale_id=N'%07%'", query);
            Assert.Contains("left(a.branch_no,4) IN('0001')", query);
        }

        /// <summary>
        /// The sales analysis by season without a period but with a store: the stock columns are read for that
        /// store only, as the stock total is.
        /// </summary>
        [Fact]
        public void SaleAnalysisBySeason_WithoutDates_StockKeepsTheStoreFilter()
        {
            string log = _sql.LogOf(() => new RptSaleAnalysisSeasonAppService()
                .Query(1, 20, null, true, Conditions(new { branch_no = "0001" }), "1001", "0000", "0", false, "", null));

            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("b.season_no"));
            string stock = query.Substring(query.IndexOf("FROM t_im_branch_stock"));
            Assert.Contains("a.branch_no LIKE @branch_no", stock);
        }

        /// <summary>
        /// The sales analysis by brand takes an item without a sale tax rate as untaxed, not as taxed at 100 %.
        /// </summary>
        [Fact]
        public void SaleAnalysisByBrand_ItemWithoutTaxRate_CountsAsUntaxed()
        {
            ReportSumDTO<RptSaleAnalysisBrandDTO> sum;

            string log = _sql.LogOf(() => new RptSaleAnalysisBrandAppService()
                .CreateReportMapping(Conditions(new { beginDate = "2024-01-01" }), "1001", "0000", "0", false, "", out sum));

            string[] queries = log.Split('\n').Where(l => l.Contains("as not_tax_amt")).ToArray();
            Assert.NotEmpty(queries);
            Assert.All(queries, q => Assert.Contains("(1 + isnull(b.sale_tax,0))", q));
        }

        /// <summary>
        /// The supplier sales by pay way with several complete supplier codes, "[0001][0002]", filter by each of
        /// them.
        /// </summary>
        [Fact]
        public void SupplierSalesByPayWay_SeveralSupplierCodes_FilterByEach()
        {
            string log = _sql.LogOf(() => new RptSupcustPayWayAppService()
                .Query(1, 20, null, true, Conditions(new { supcust_no = "[0001][0002]" }), "1001", "0000", "0", false, "", null));

            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("assign_amount"));
            Assert.Contains("CHARINDEX('[' + c.main_supcust + ']', @supcust_no) > 0", query);
            Assert.Contains("@supcust_no=N'[0001][0002]'", query);
        }

        /// <summary>
        /// The profit by store and sales mode (a report) skips filters that the page sends cleared (JSON null)
        /// instead of failing on them, both in its query and in its parameters.
        /// </summary>
        [Fact]
        public void ProfitByStoreAndSalesMode_ClearedFilters_AreLeftOut()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptProfitAnalysisBranch", branch_no = (string)null, item_brand = (string)null, sale_way = (string)null });
            GridResponseDTO<RptProfitAnalysisBranchDTO> grid = null;

            string log = _sql.LogOf(() => grid = new RptProfitAnalysisBranchController().Query(data));

            Assert.True(grid.success, grid.message);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("t_da_jxc_daysum a"));
            Assert.DoesNotContain("@branch_no", query);
            Assert.DoesNotContain("@sale_way", query);
        }

        /// <summary>
        /// The customer spending by store and by till (reports), asked by the administrator for one salesperson only,
        /// put that salesperson's filter after a WHERE in the till-flow subquery.
        /// </summary>
        [Fact]
        public void CustomerConsumption_SalespersonOnly_FiltersAfterAWhere()
        {
            JObject Data(string gridFlag) => JObject.FromObject(new { rows = 20, page = 1, gridFlag, sale_man = "07" });
            GridResponseDTO<RptCustomerConsumeBranchDTO> branch = null;
            GridResponseDTO<RptCustomerConsumePOSDTO> pos = null;

            string log = _sql.LogOf(() => { branch = new RptCustomerConsumeBranchController().Query(Data("RptCustomerConsumeBranch")); pos = new RptCustomerConsumePOSController().Query(Data("RptCustomerConsumePOS")); });

            Assert.True(branch.success, branch.message);
            Assert.True(pos.success, pos.message);
            string[] queries = log.Split('\n').Where(l => l.Contains("ROW_NUMBER") && l.Contains("t_rm_saleflow.sale_man like @sale_man")).ToArray();
            Assert.Equal(2, queries.Length);
            Assert.All(queries, q => Assert.Matches(@"t_rm_saleflow WITH\(nolock\)\s+WHERE 1=1\s+AND t_rm_saleflow\.sale_man like @sale_man", q));
        }

        /// <summary>
        /// The unpaid credit-sale report takes its date range on the sale day, as unpaid sales have no payment day;
        /// the credit sales summary by customer counts each sale line once however many ways it was paid.
        /// </summary>
        [Fact]
        public void CreditSales_UnpaidByOperDate_SummaryOncePerSaleLine()
        {
            var unpaid = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptGZQueryNotReturn", beginDate = "2024-01-01", endDate = "2024-01-31" });
            var summary = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptGZDetailQuerySum", beginDate = "2024-01-01" });
            GridResponseDTO<RptGZQueryNotReturnDTO> grid = null;

            string log = _sql.LogOf(() => grid = new RptGZQueryNotReturnController().Query(unpaid));
            string sums = _sql.LogOf(() => new RptGZDetailQuerySumController().Query(summary));

            Assert.True(grid.success, grid.message);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("FROM t_rm_gzcustomer left join"));
            Assert.Contains("t_rm_gzcustomer.oper_date >= @beginDate", query);
            Assert.Contains("t_rm_gzcustomer.oper_date <= @endDate", query);
            Assert.DoesNotContain("pay_date >=", query);
            string sumQuery = sums.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("t_rm_gzcustomer a"));
            Assert.Contains("(select flow_no, max(sale_man) as sale_man from t_rm_payflow with(nolock) group by flow_no) f on b.flow_no=f.flow_no", sumQuery);
        }

        /// <summary>
        /// The item sales analysis (a report) filtered by supplier area joins the items' suppliers whose area it
        /// compares, and binds the area as a prefix.
        /// </summary>
        [Fact]
        public void SaleAnalysisByItem_SupplierArea_JoinsTheSuppliersAndBindsTheArea()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptSaleAnalysisItemNoGroup", beginDate = "2024-01-01", sup_area = "01", hasSum = "1" });
            GridResponseDTO<RptSaleAnalysisItemDTO> grid = null;

            string log = _sql.LogOf(() => grid = new RptSaleAnalysisItemNoGroupController().Query(data));

            Assert.True(grid.success, grid.message);
            string query = log.Split('\n').First(l => l.Contains("s7.supcust_clsno"));
            Assert.Contains("left join t_bd_supcust_info s7 on b.main_supcust=s7.supcust_no", query);
            Assert.Contains("@sup_area=N'01%'", query);
        }

        /// <summary>
        /// The item sales analysis paged through its row mapping, asked without the subtotal choice, keeps its
        /// subtotals, as its siblings do, instead of failing.
        /// </summary>
        [Fact]
        public void SaleAnalysisByItem_WithoutSubtotalChoice_Answers()
        {
            var rows = new RptSaleAnalysisItemNoGroupAppService().Query(new Dictionary<int, object>(), 1, 20, null, true,
                Conditions(new { beginDate = "2024-01-01" }), "1001", "0000", "0", false, "", null);

            Assert.Empty(rows);
        }

        /// <summary>
        /// The archived sale flow (a group report) filtered by store class keeps the stores of that class.
        /// </summary>
        [Fact]
        public void SaleFlowHistory_StoreClass_FiltersTheStores()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptSaleFlowHis", beginDate = "2024-01-01", branch_clsno = "01" });
            QueryOneResponseDTO<bool> made = null;

            string log = _sql.LogOf(() => made = new RptSaleFlowHisController().CreateReportSum(data));

            Assert.True(made.success, made.message);
            string mapping = log.Split('\n').Single(l => l.Contains("t_rm_saleflow_his a") && l.Contains("AS rn,sell_way FROM det"));
            Assert.Contains("branch_clsno LIKE @branch_clsno", mapping);
            Assert.Contains("@branch_clsno=N'01%'", mapping);
        }

        /// <summary>
        /// The luggage report by item (a report) skips filters that the page sends cleared (JSON null), both in its
        /// query and in its parameters.
        /// </summary>
        [Fact]
        public void LuggageByItem_ClearedFilters_AreLeftOut()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptLuggageQueryQty", beginDate = "2024-01-01", endDate = (string)null, item_no = (string)null });
            GridResponseDTO<RptLuggageQueryQtyDTO> grid = null;

            string log = _sql.LogOf(() => grid = new RptLuggageQueryQtyController().Query(data));

            Assert.True(grid.success, grid.message);
            string query = log.Split('\n').First(l => l.Contains("t_rm_tend_luggage_info") && l.Contains("@beginDate="));
            Assert.DoesNotContain("@endDate", query);
            Assert.DoesNotContain("@item_no", query);
        }
    }
}
