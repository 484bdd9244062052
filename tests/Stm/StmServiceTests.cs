using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Stm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Stm
{
    /// <summary>
    /// Stock (Stm) jobs through their application services, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class StmServiceTests
    {
        private readonly SqlStandIn _sql;

        public StmServiceTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        private static Dictionary<string, JToken> Conditions(object values)
        {
            return JObject.FromObject(values).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        /// <summary>
        /// The stock in/out report sends the SQL built from the request's conditions, read uncommitted, and returns the grid.
        /// </summary>
        [Fact]
        public void StockInOutReport_SendsConditionsAsParameters()
        {
            var service = new RptStockInOutAppService();
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001", item_no = "A01", item_choice = "2" });

            List<RptStockInOutDTO> rows = null;
            string log = _sql.LogOf(() => rows = service.Query(1, 20, "item_no", true, conditions, "1001", "0000", "0", false, "", null));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("WITH det AS("));
            Assert.Contains("AND b.branch_no LIKE @branch_no", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.Contains("(b.item_no LIKE @item_no or b.sheet_item LIKE @item_no )", query);
            Assert.Contains("@item_no=N'A01%'", query);
            Assert.Contains("AND b.db_no='+'", query);
            Assert.Contains("rn >= 1", query);
        }

        /// <summary>
        /// Saving a new other-in/out (IO) sheet (controller) numbers it and writes master and details in one transaction.
        /// </summary>
        [Fact]
        public void IOSheetSave_NewSheet_WritesMasterAndDetailsInOneTransaction()
        {
            var data = JObject.FromObject(new { master = new { branch_no = "0001", memo = "报溢" }, details = new[] { new { item_no = "A01", real_qty = 3, price = 10 } } });
            SaveResponseDTO<IOMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new IOController().SaveSheet(data));

            Assert.True(res.success, res.message);
            Assert.StartsWith("IO0000", res.master.sheet_no);
            string[] lines = Fim.FinanceTests.AssertOneTransaction(log, "t_im_sheet_", 2);
            Assert.Contains(lines, l => l.Contains("INSERT [dbo].[t_im_sheet_detail]") && l.Contains("N'A01'"));
            Assert.Contains(lines, l => l.Contains("INSERT [dbo].[t_im_sheet_master]") && l.Contains("N'" + res.master.sheet_no + "'") && l.Contains("N'IO'"));
        }

        /// <summary>
        /// Approving or deleting an IO sheet (controller) the database doesn't hold answers with the code's own message
        /// and writes nothing.
        /// </summary>
        [Fact]
        public void IOSheetApproveAndDelete_UnknownSheet_AnswerNotExist()
        {
            var controller = new IOController();
            ApproveResponseDTO<IOMasterDTO> approved = null;
            DeleteResponseDTO deleted = null;

            string log = _sql.LogOf(() =>
            {
                approved = controller.ApproveSheet(JObject.FromObject(new { master = new { sheet_no = "IO000124010001" }, details = new object[0] }));
                deleted = controller.DeleteSheet(JObject.FromObject(new { sheetNoList = new[] { "IO000124010001" } }));
            });

            Assert.False(approved.success);
            Assert.Equal("单据IO000124010001不存在", approved.message);
            Assert.Equal("单据IO000124010001不存在", deleted.message);
            Assert.DoesNotContain(log.Split('\n'), l => l.Contains("UPDATE") || l.Contains("DELETE"));
        }

        /// <summary>
        /// A package split/combine sheet (CS, a plain sheet) saved through its controller writes master, lines and
        /// barcode quantities in one transaction.
        /// </summary>
        [Fact]
        public void PackageSheet_SaveNew_WritesInOneTransaction()
        {
            var data = JObject.FromObject(new { master = new { branch_no = "0001", item_no = "P01", qty = 2m, price = 5m }, details = new[] { new { row_id = 1, item_no = "A01", real_qty = 4m, qty = 2m, price = 5m } },
                barcodeDetails = new[] { new { item_no = "A01", item_barcode = "A0101", qty = 4m } } });
            SaveResponseDTO<CSMasterDTO> saved = null;

            string log = _sql.LogOf(() => saved = new CSController().SaveSheet(data));

            Assert.True(saved.success, saved.message);
            string[] lines = Fim.FinanceTests.AssertOneTransaction(log, "t_im_", 3);
            Assert.Contains(lines, l => l.Contains("INSERT [dbo].[t_im_sheet_barcode_qty]") && l.Contains("N'A0101'"));
        }

        /// <summary>
        /// A business sheet (JO) saved through its controller is numbered and writes master and lines in one transaction.
        /// </summary>
        [Fact]
        public void BusinessSheet_SaveNew_WritesInOneTransaction()
        {
            var data = JObject.FromObject(new { master = new { branch_no = "0001" }, details = new[] { new { row_id = 1, item_no = "A01", real_qty = 2m, price = 5m, sub_amt = 10m } } });
            SaveResponseDTO<JOMasterDTO> saved = null;

            string log = _sql.LogOf(() => saved = new JOController().SaveSheet(data));

            Assert.True(saved.success, saved.message);
            Assert.StartsWith("JO", saved.master.sheet_no);
            Fim.FinanceTests.AssertOneTransaction(log, "t_im_sheet_", 2);
        }

        /// <summary>
        /// The barcode stock of an item (stock-count sheet) is read for the item and branch given.
        /// </summary>
        [Fact]
        public void CountSheetItemBarcodeInfo_ReadsBarcodesWithBranchStock()
        {
            List<BarcodeStockInfoDTO> rows = null;

            string log = _sql.LogOf(() => rows = new CRAppService().QueryItemBarcodeInfo("A01", "0001"));

            Assert.Empty(rows);
            Assert.Contains("t_im_barcode_stock", log);
            Assert.Contains("N'A01'", log);
            Assert.Contains("N'0001'", log);
        }

        /// <summary>
        /// The stock-by-item report (controller) sends the request's conditions as parameters; with no auto-transfer
        /// item in the database (combine_sta 4) the stock of component items is not converted to a main item.
        /// </summary>
        [Fact]
        public void StockByItemReport_Query_SendsConditionsWithoutAutoTransferWhenNoneExists()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptStockQueryItem", item_no = "A01", item_name = "衬衫", unit_no = "件" });
            GridResponseDTO<RptStockQueryItemDTO> res = null;

            string log = _sql.LogOf(() => res = new RptStockQueryItemController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string[] lines = log.Split('\n');
            Assert.Contains(lines, l => l.Contains("[t_bd_item_info]") && l.Contains("N'4'"));
            string page = lines.Single(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("t_im_branch_stock"));
            Assert.Contains("@item_no=N'A01%'", page);
            Assert.Contains("@item_name=N'%衬衫%'", page);
            Assert.Contains("@unit_no=N'件%'", page);
            Assert.DoesNotContain("自动转货", page);
        }

        /// <summary>
        /// The grouped stock report (controller) keeps only the stock below the given quantity, as a parameter.
        /// </summary>
        [Fact]
        public void StockGroupReport_Query_FiltersStockBelowTheGivenQuantity()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptStockQueryWS", branch_no = "0001", stock_less = "5" });
            var controller = new RptStockQueryWSController();
            GridResponseDTO<RptStockQueryWSDTO> grid = null;

            string log = _sql.LogOf(() => { controller.CreateReportSum(data); grid = controller.Query(data); });

            Assert.True(grid.success, grid.message);
            Assert.Empty(grid.rows);
            string query = log.Split('\n').First(l => l.Contains("AND s.stock_qty < @stock_less"));
            Assert.Contains("@stock_less=5", query);
            Assert.Contains("@branch_no=N'0001%'", query);
        }

        /// <summary>
        /// The horizontal stock grid (controller) hands the SQL built from the conditions to its stored procedure;
        /// without rows it answers the code's own message.
        /// </summary>
        [Fact]
        public void StockHorizontalGrid_Query_CallsItsProcedureWithTheConditions()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptStockQueryHorizontal", item_barcode = "6901", color_id = "01" });
            object res = null;

            string log = _sql.LogOf(() => res = new RptStockQueryHorizontalController().Query(data));

            Assert.Equal(0, (int)JObject.FromObject(res)["total"]);
            string call = log.Substring(log.IndexOf("EXEC pr_stock_horizontal"));
            Assert.Contains("barcode.item_barcode like ''6901%''", call);
            Assert.Contains("barcode.color_id like ''01%''", call);
            var noRows = JObject.FromObject(new RptStockQueryHorizontalController().Query(JObject.FromObject(new { page = 1, gridFlag = "RptStockQueryHorizontal" })));
            Assert.Equal(string.Format(Message.ArgNull, "rows"), (string)noRows["message"]);
        }

        /// <summary>
        /// The purchase in-transit report (controller) sends its CTE with the request's conditions as parameters and
        /// returns the grid.
        /// </summary>
        [Fact]
        public void PurchaseInTransitReport_Query_SendsConditionsAsParameters()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptRoutingStockQueryPO", supply_no = "S01", item_barcode = "6901" });
            GridResponseDTO<RptRoutingStockQueryPODTO> res = null;

            string log = _sql.LogOf(() => res = new RptRoutingStockQueryPOController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Single(l => l.Contains("WITH det AS (") && l.Contains("ROW_NUMBER() OVER"));
            Assert.Contains("m.trans_no = 'PO'", query);
            Assert.Contains("AND m.supcust_no LIKE @supply_no", query);
            Assert.Contains("@supply_no=N'S01%'", query);
            Assert.Contains("@item_barcode=N'6901%'", query);
        }

        /// <summary>
        /// The stock-take analysis by item (controller) reads the approved stock-take sheets' sum lines in the date range
        /// with the request's conditions as parameters, values the difference at the item's purchase and sale price, and
        /// returns the grid.
        /// </summary>
        [Fact]
        public void StockTakeAnalysisByItem_Query_ReadsApprovedSheetsWithConditionsAsParameters()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptPDSheetAnalysisItem", beginDate = "2024-03-01", endDate = "2024-03-31", branch_no = "0001", item_brand = "B1" });
            GridResponseDTO<RptPDSheetAnalysisItemDTO> res = null;

            string log = _sql.LogOf(() => res = new RptPDSheetAnalysisItemController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Single(l => l.Contains("t_im_check_sum") && l.Contains("ROW_NUMBER() OVER"));
            Assert.Contains("INNER JOIN t_im_check_sum q ON q.sheet_no = m.sheet_no", query);
            Assert.Contains("m.approve_flag = '1' AND m.work_date >= @begindate AND m.work_date <= @enddate", query);
            Assert.Contains("q.balance_qty * i.price AS in_amt", query);
            Assert.Contains("AND m.branch_no LIKE @branch_no AND i.item_brand LIKE @item_brand", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.Contains("@item_brand=N'B1%'", query);
            Assert.Contains("@enddate='2024-03-31 23:59:59", query);
        }

        /// <summary>
        /// A store operator's over-stock report passes the login store to its branch condition as a parameter.
        /// </summary>
        [Fact]
        public void OverStockReport_StoreLogin_PassesTheLoginStoreAsParameter()
        {
            var conditions = Conditions(new { item_clsno = "01" });

            string log = _sql.LogOf(() => new RptOverStockAppService().Query(1, 20, null, true, conditions, "2001", "0002", "0", false, "", null));

            string query = log.Split('\n').Single(l => l.Contains("t_da_jxc_daysum") && l.Contains("ROW_NUMBER() OVER"));
            Assert.Contains("and info.branch_no = @login_branch_no", query);
            Assert.Contains("@login_branch_no=N'0002'", query);
            Assert.DoesNotContain("'0002'", query.Substring(0, query.IndexOf("@login_branch_no=")));
        }

        /// <summary>
        /// The item picker of the count-record sheet (YP) by class sends the class as a parameter.
        /// </summary>
        [Fact]
        public void CountRecordItemPicker_ByClass_SendsTheClassAsParameter()
        {
            int total = 0;
            List<YPItemDTO> rows = null;
            var query = new Dictionary<string, object> { { "itemNo", "" } };

            string log = _sql.LogOf(() => rows = new YPAppService().LoadSelectItems("cls", "01", "0001", query, "1001", "0000", 1, 20, out total, "Detail"));

            Assert.Empty(rows);
            string sql = log.Substring(log.IndexOf("from t_bd_item_info ii"));
            Assert.Contains("and ii.item_clsno like @id + '%'", sql);
            Assert.Contains("@id=N'01'", sql);
        }

        /// <summary>
        /// The count-record sheet's reference info for a barcode (controller) reads that barcode's stock.
        /// </summary>
        [Fact]
        public void CountRecordReferenceInfo_ForABarcode_ReadsTheBarcodeStock()
        {
            BaseResponseDTO res = null;

            string log = _sql.LogOf(() => res = new YPController().LoadReferenceInfo(JObject.FromObject(new { branchNo = "0001", itemNo = "A01", itemBarcode = "A0101" })));

            Assert.True(res.success, res.message);
            Assert.Contains(log.Split('\n'), l => l.Contains("[t_im_barcode_stock]") && l.Contains("N'A0101'"));
        }

        /// <summary>
        /// The item pickers of the count (CR) and count-record (YP) sheets, asked for a six-character stock number,
        /// read the branch's trade type by the stock's four-character branch, as they read its prices.
        /// </summary>
        [Fact]
        public void CountItemPickers_SixCharacterStock_ReadTheTradeTypeOfItsBranch()
        {
            int total = 0;
            var query = new Dictionary<string, object> { { "itemNo", "" } };

            string log = _sql.LogOf(() =>
            {
                new CRAppService().LoadSelectItems("cls", "01", "000101", new Dictionary<string, object>(query), "1001", "0000", 1, 20, out total, "Detail");
                new YPAppService().LoadSelectItems("cls", "01", "000101", new Dictionary<string, object>(query), "1001", "0000", 1, 20, out total, "Detail");
            });

            string[] picks = log.Split('\n').Where(l => l.Contains("trade_type FROM t_bd_branch_info")).ToArray();
            Assert.Equal(2, picks.Length);
            Assert.All(picks, l => Assert.Contains("WHERE substring(branch_no,1,4) = left(@branchno,4)) AS bi", l));
            Assert.All(picks, l => Assert.Contains("@branchno=N'000101'", l));
        }

        /// <summary>
        /// The colour and size pickers of an item (count-record and count sheets) page and count only the codes the
        /// item has barcodes in.
        /// </summary>
        [Fact]
        public void ItemColourAndSizePickers_PageOnlyTheItemsCodes()
        {
            int total;

            string log = _sql.LogOf(() =>
            {
                new YPAppService().QueryColorBarcodeWithItemNo("", "A01", 2, 10, out total);
                new YPAppService().QuerySizeBarcodeWithItemNo("", "A01", 2, 10, out total);
                new CRAppService().QueryColorBarcodeWithItemNo("", "A01", 2, 10, out total);
                new CRAppService().QuerySizeBarcodeWithItemNo("", "A01", 2, 10, out total);
            });

            string[] counts = log.Split('\n').Where(l => l.Contains("COUNT(") && (l.Contains("[t_bd_color_code]") || l.Contains("[t_bd_size_code]"))).ToArray();
            Assert.Equal(4, counts.Length);
            Assert.All(counts, l => Assert.Contains("[t_bd_item_barcode]", l));
            Assert.All(counts, l => Assert.Contains("N'A01'", l));
        }

        /// <summary>
        /// The stock reports by branch, by supplier and by style, run by the administrator with no filter, count stock
        /// items only; the style report masks the supplier name for a store that may not see suppliers.
        /// </summary>
        [Fact]
        public void StockReports_NoFilter_KeepOnlyStockItems()
        {
            var none = Conditions(new { });

            string log = _sql.LogOf(() =>
            {
                new RptStockQueryBranchAppService().Query(1, 20, null, true, none, "1001", "0000", "0", false, "", null);
                new RptStockQuerySupplyAppService().Query(1, 20, null, true, none, "1001", "0000", "0", false, "", null);
                new RptStockQueryWSItemSubnoSumAppService().Query(1, 20, null, true, none, "1001", "0001", "0", false, "", null);
            });

            string[] pages = log.Split('\n').Where(l => l.Contains("ROW_NUMBER() OVER")).ToArray();
            Assert.Equal(3, pages.Length);
            Assert.All(pages, l => Assert.Contains("AND i.item_stock = '1'", l));
            Assert.Contains("sup_name = '****'", pages[2]);
        }

        /// <summary>
        /// The stock adjustment detail takes a filter cleared to JSON null as no filter, and the stock reports by brand
        /// and by class run without a supplier key; the class report filters a counter by its own parameter.
        /// </summary>
        [Fact]
        public void StockReports_ClearedOrMissingFilters_AreLeftOut()
        {
            var adjust = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", item_no = (string)null, branch_no = "0001" });

            string log = _sql.LogOf(() =>
            {
                new RptStockAdjustQueryTopAppService().Query(1, 20, null, true, adjust, "1001", "0000", "0", false, "", null);
                new RptStockQueryBrandAppService().Query(1, 20, null, true, Conditions(new { item_no = "A01" }), "1001", "0000", "0", false, "", null);
                new RptStockQueryClassAppService().Query(1, 20, null, true, Conditions(new { rm_counter = "01" }), "1001", "0000", "0", false, "", null);
            });

            string[] lines = log.Split('\n');
            string[] pages = lines.Where(l => l.Contains("ROW_NUMBER() OVER")).ToArray();
            Assert.Equal(3, pages.Length);
            Assert.Contains("@branch_no=N'0001%'", pages[0]);
            Assert.DoesNotContain("@item_no", pages[0]);
            Assert.Contains("@item_no=N'A01%'", pages[1]);
            Assert.Contains(lines, l => l.Contains("c.counter_id LIKE @rm_counter") && l.Contains("@rm_counter=N'01%'"));
        }

        /// <summary>
        /// The price-change (PC) sheets' list asked without the approved field answers, approval left unfiltered.
        /// </summary>
        [Fact]
        public void PCSheets_QueryOrdersWithoutApproved_AreListed()
        {
            GridResponseDTO<PCOrderDTO> res = null;

            string log = _sql.LogOf(() => res = new PCController().QueryOrders(JObject.FromObject(new { rows = 20, page = 1 })));

            Assert.True(res.success, res.message);
            Assert.Contains(log.Split('\n'), l => l.Contains("[t_pc_price_flow_master]") && !l.Contains("= [Extent1].[approve_flag]"));
        }

        /// <summary>
        /// Completing the prices of a stock sheet's items (controllers) where the stock has no price row for the item
        /// answers with the item, its price left empty.
        /// </summary>
        [Fact]
        public void SheetCompletePrices_ItemWithoutPriceRow_AnswersTheItem()
        {
            var request = JObject.FromObject(new { branchNo = "0001", itemNos = new[] { "A01" } });
            QueryListResponseDTO<OODetailDTO> res = null;

            string log = _sql.LogOf(() => res = new OOController().CompletePriceInfo(request));

            Assert.True(res.success, res.message);
            Assert.Equal("A01", res.data.Single().item_no);
            Assert.Null(res.data.Single().price);
            Assert.Contains(log.Split('\n'), l => l.Contains("t_pc_branch_price") && l.Contains("N'A01'"));
            BaseResponseDTO[] others = { new IOController().CompletePriceInfo(request), new JOController().CompletePriceInfo(request), new DCController().CompletePriceInfo(request),
                new CRController().CompletePriceInfo(request), new PCController().CompletePriceInfo(request), new CSController().CompletePriceInfo(request) };
            Assert.All(others, r => Assert.True(r.success, r.message));
        }

        /// <summary>An operator other than 1001 with the super-grant flag and both stock rights.</summary>
        private class SuperGrantOperator : OperGrantService, IOperGrantService
        {
            public new bool SuperGrant_flag(string operId) { return true; }
            public new bool HasStockRight(string operId) { return true; }
            public new bool HasOtherStockRight(string operId) { return true; }
        }

        private class SuperGrantBranchStock : RptBranchStockQueryAppService
        {
            public SuperGrantBranchStock() { _grantSrv = new SuperGrantOperator(); }
        }

        /// <summary>
        /// A super-grant operator with both stock rights sees the branch stock of every branch, as operator 1001 does.
        /// </summary>
        [Fact]
        public void BranchStockReport_SuperGrantOperator_IsNotLimitedToNoBranch()
        {
            string log = _sql.LogOf(() => new SuperGrantBranchStock().Query(1, 20, null, true, Conditions(new { item_no = "A01" }), "2001", "0001", "0", false, "", null));

            string query = log.Split('\n').Single(l => l.Contains("WITH det AS("));
            Assert.DoesNotContain("1 = 2", query);
            Assert.Contains("a.item_no LIKE @item_no", query);
            Assert.DoesNotContain("LEFT(a.branch_no, 4) IN", query);
        }

        /// <summary>
        /// The stock in/out summary reports keep only the flow rows of the barcode the user gave.
        /// </summary>
        [Theory]
        [InlineData(typeof(RptStockInOutSummaryAppService))]
        [InlineData(typeof(RptStockInOutSummaryBrandAppService))]
        [InlineData(typeof(RptStockInOutSummaryBigClassAppService))]
        [InlineData(typeof(RptStockInOutSummaryBarcodeAppService))]
        public void StockInOutSummaryReport_BarcodeCondition_FiltersFlowRows(Type report)
        {
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", item_barcode = "6901" });

            string log = _sql.LogOf(() => report.GetMethod("Query").Invoke(Activator.CreateInstance(report), new object[] { 1, 20, null, true, conditions, "1001", "0000", "0", false, "", null }));

            string query = log.Split('\n').Single(l => l.Contains("WITH det AS("));
            Assert.Contains("b.item_barcode LIKE @item_barcode", query);
            Assert.Contains("@item_barcode=N'6901%'", query);
        }

        /// <summary>
        /// The big-class stock report filters by the counter the user set, in its cost totals as in its rows.
        /// </summary>
        [Fact]
        public void StockBigClassReport_CounterCondition_FiltersCostTotalsByItsParameter()
        {
            var conditions = Conditions(new { rm_counter = "C01" });

            string log = _sql.LogOf(() => new RptStockQueryBigClassAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null));

            string totals = log.Split('\n').Single(l => l.Contains("AS cost_amt"));
            Assert.Contains("c.counter_id LIKE @rm_counter", totals);
            Assert.Contains("@rm_counter=N'C01%'", totals);
        }
    }
}
