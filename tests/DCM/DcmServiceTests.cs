using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.DCM;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.DCM
{
    /// <summary>
    /// Distribution (DCM) jobs through their application services, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class DcmServiceTests
    {
        private readonly SqlStandIn _sql;

        public DcmServiceTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        /// <summary>
        /// The direct-delivery report by branch (controller) sends the SQL built from the request's conditions and
        /// returns the grid.
        /// </summary>
        [Fact]
        public void DirectDeliveryBranchReport_SendsConditionsAsParameters()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptDirectDeliveryQueryBranch", beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001", d_branch_no = "0002" });
            GridResponseDTO<RptDirectDeliveryQueryBranchDTO> res = null;

            string log = _sql.LogOf(() => res = new RptDirectDeliveryQueryBranchController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.Contains("@branch_no=N'0001%'", log);
            Assert.Contains("@d_branch_no=N'0002%'", log);
        }

        /// <summary>
        /// The transfer summary by sheet (controller) filters the approved TO/TI sheets by the request's type and sheet
        /// number, sent as parameters, and returns the grid.
        /// </summary>
        [Fact]
        public void TransferSheetSummary_SendsConditionsAsParameters()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptTrySummarizeSheet", beginDate = "2024-01-01", trans_no = "TO", sheet_no = "TO-0012" });
            GridResponseDTO<RptTrySummarizeSheetDTO> res = null;

            string log = _sql.LogOf(() => res = new RptTrySummarizeSheetController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.Contains("m.trans_no = @trans_no", log);
            Assert.Contains("@trans_no=N'TO'", log);
            Assert.Contains("@sheet_no=N'TO0012%'", log);
        }

        /// <summary>
        /// A transfer-apply (TA) sheet, a business sheet, is saved through its controller in one transaction;
        /// approving or deleting one the database doesn't hold answers with the code's own message.
        /// </summary>
        [Fact]
        public void TASheet_SaveThenApproveAndDeleteUnknown()
        {
            var controller = new TAController();
            var data = JObject.FromObject(new { master = new { branch_no = "0001", d_branch_no = "0000" }, details = new[] { new { row_id = 1, item_no = "A01", real_qty = 2m, price = 5m, sub_amt = 10m } } });
            SaveResponseDTO<TAMasterDTO> saved = null;
            ApproveResponseDTO<TAMasterDTO> approved = null;
            DeleteResponseDTO deleted = null;

            string log = _sql.LogOf(() => saved = controller.SaveSheet(data));
            string unknown = _sql.LogOf(() =>
            {
                approved = controller.ApproveSheet(JObject.FromObject(new { master = new { sheet_no = "TA000124010001" }, details = new object[0] }));
                deleted = controller.DeleteSheet(JObject.FromObject(new { sheetNoList = new[] { "TA000124010001" } }));
            });

            Assert.True(saved.success, saved.message);
            Assert.StartsWith("TA", saved.master.sheet_no);
            Fim.FinanceTests.AssertOneTransaction(log, "t_im_sheet_", 2);
            Assert.Equal("单据TA000124010001不存在", approved.message);
            Assert.Equal("单据TA000124010001不存在", deleted.message);
            Assert.DoesNotContain(unknown.Split('\n'), l => l.Contains("UPDATE") || l.Contains("DELETE"));
        }

        /// <summary>
        /// A direct delivery (DO), a clothing business sheet, saved through its controller writes master and lines in
        /// one transaction.
        /// </summary>
        [Fact]
        public void DOSheet_SaveNew_WritesInOneTransaction()
        {
            var data = JObject.FromObject(new { master = new { branch_no = "0000", d_branch_no = "0001" }, details = new[] { new { row_id = 1, item_no = "A01", real_qty = 2m, price = 5m, sub_amt = 10m } } });
            SaveResponseDTO<DOMasterDTO> saved = null;

            string log = _sql.LogOf(() => saved = new DOController().SaveSheet(data));

            Assert.True(saved.success, saved.message);
            Assert.StartsWith("DO", saved.master.sheet_no);
            Fim.FinanceTests.AssertOneTransaction(log, "t_im_sheet_", 2);
        }

        /// <summary>
        /// A new transfer-out (TO) sheet saved through its controller stores the logged-in operator as its maker, not
        /// the operator the request's master carries (none here).
        /// </summary>
        [Fact]
        public void TOSheet_SaveNew_StoresTheLoggedInOperator()
        {
            TestSession.LogIn("2001", "0001");
            var data = JObject.FromObject(new { master = new { branch_no = "0001", d_branch_no = "0002" }, details = new[] { new { row_id = 1, item_no = "A01", real_qty = 2m, price = 5m, sub_amt = 10m } } });
            SaveResponseDTO<TOMasterDTO> saved = null;

            string log = _sql.LogOf(() => saved = new TOController().SaveSheet(data));

            Assert.True(saved.success, saved.message);
            Assert.Equal("2001", saved.master.oper_id);
            string insert = log.Split('\n').Single(l => l.Contains("INSERT [dbo].[t_im_sheet_master]"));
            Assert.Contains("N'2001'", insert);
        }

        /// <summary>
        /// The replenish-trace report with subtotals (controller) limits a store's operator to the rows of his own
        /// store; the administrator is not limited.
        /// </summary>
        [Fact]
        public void ReplenishTraceGroupReport_LimitsAStoreOperatorButNotTheAdministrator()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptReplenishTraceStoreItemWithSubSum", beginDate = "2024-01-01", endDate = "2024-01-31" });
            const string ownStore = "left(aa.d_branch_no,4) = '0001'";

            TestSession.LogIn("2001", "0001");
            GridResponseDTO<RptReplenishTraceStoreBranchItemDTO> grid = null;
            string store = _sql.LogOf(() => { var c = new RptReplenishTraceStoreItemWithSubSumController(); c.CreateReportSum(data); grid = c.Query(data); });
            TestSession.LogIn(EVMETOR.ESHOP5.PublicComponent.GlobalVar.AdminId, "0001");
            string admin = _sql.LogOf(() => { var c = new RptReplenishTraceStoreItemWithSubSumController(); c.CreateReportSum(data); c.Query(data); });

            Assert.True(grid.success, grid.message);
            Assert.Contains(ownStore, store);
            Assert.Contains("@beginDate", store);
            Assert.DoesNotContain(ownStore, admin);
        }

        /// <summary>
        /// The distribution guide (controller) queries the out-branch's items for the in-branches given, with the
        /// branches as parameters; without in-branches it answers which argument is missing.
        /// </summary>
        [Fact]
        public void DistributionGuide_Query_SendsTheBranchesAndRequiresInBranches()
        {
            var controller = new DistributionGuideController();

            var missing = (BaseResponseDTO)controller.Query(JObject.FromObject(new { outBranch = "0000" }));
            string log = _sql.LogOf(() => controller.Query(JObject.FromObject(new { outBranch = "0000", inBranches = new[] { "0001", "0002" } })));

            Assert.False(missing.success);
            Assert.Equal(string.Format(Message.ArgNull, "inBranches"), missing.message);
            Assert.Contains("[t_bd_branch_info]", log);
            Assert.Contains("@out_branch=N'0000'", log);
        }

        /// <summary>
        /// The sheets a direct delivery (DO) can take over for a store are the approved, open transfer sheets (DY) it
        /// orders and the approved transfer applications (AP) it made, read in one query.
        /// </summary>
        [Fact]
        public void DirectDeliveryVouchers_ForAStore_ReadOpenTransferSheetsAndApplicationsInOneQuery()
        {
            int total = 0;
            List<DOVoucherNoDTO> rows = null;

            string log = _sql.LogOf(() => rows = new DOAppService().QuerySheetNoListForDY("2", "0001", false, "", "DY01", null, true, 1, 20, out total));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("[t_pm_sheet_master]"));
            Assert.Contains("[t_im_sheet_master]", query);
            Assert.Contains("UNION", query);
            Assert.Contains("N'DY'", query);
            Assert.Contains("N'AP'", query);
            Assert.Contains("N'%DY01%'", query);
            Assert.Contains("N'0001'", query);
        }

        /// <summary>
        /// The delivery review (CH) sheet's reference info (controller) looks up the direct delivery it reviews.
        /// </summary>
        [Fact]
        public void DeliveryReviewReferenceInfo_LooksUpTheReviewedDelivery()
        {
            BaseResponseDTO res = null;

            string log = _sql.LogOf(() => res = new CHController().LoadReferenceInfo(JObject.FromObject(new { branchNo = "0001", itemNo = "A01", supplyNo = "", VoucherNo = "DO000124010001" })));

            Assert.True(res.success, res.message);
            Assert.Contains(log.Split('\n'), l => l.Contains("[t_im_sheet_master]") && l.Contains("N'DO000124010001'"));
        }

        /// <summary>
        /// The transfer-return (TY) sheets' list (controller) keeps to TY sheets, the type sent as a value EF binds.
        /// </summary>
        [Fact]
        public void TYSheets_QueryOrders_KeepsToTheSheetType()
        {
            GridResponseDTO<TYOrderDTO> res = null;

            string log = _sql.LogOf(() => res = new TYController().QueryOrders(JObject.FromObject(new { rows = 20, page = 1, approved = "ALL" })));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.Contains(log.Split('\n'), l => l.Contains("[t_im_sheet_master]") && l.Contains("[trans_no] = @p__linq__0") && l.Contains("@p__linq__0=N'TY'"));
        }

        /// <summary>
        /// The direct-delivery barcode report (controller) sums the barcode quantities of the sheets; a store's operator
        /// sees his store's sheets, the store bound as a parameter.
        /// </summary>
        [Fact]
        public void DirectDeliveryBarcodeReport_StoreOperator_BindsConditionsAndStore()
        {
            TestSession.LogIn("2001", "0001");
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptDirectDeliveryQueryBarcode", beginDate = "2024-01-01", item_barcode = "69", season_id = "S1" });
            GridResponseDTO<RptDirectDeliveryQueryBarcodeDTO> grid = null;

            string log = _sql.LogOf(() => { var c = new RptDirectDeliveryQueryBarcodeController(); c.CreateReportSum(data); grid = c.Query(data); });

            Assert.True(grid.success, grid.message);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("t_im_sheet_barcode_qty"));
            Assert.Contains("SUM(CASE m.trans_no WHEN 'DO' THEN bq.qty * i.price ELSE 0 END) AS mo_inprice_amt", query);
            Assert.Contains("left(m.branch_flag,4) = @login_branch_no", query);
            Assert.Contains("@login_branch_no=N'0001'", query);
            Assert.Contains("@item_barcode=N'69%'", query);
            Assert.Contains("@season_id=N'S1'", query);
        }

        /// <summary>
        /// The stock summaries by store and by item (controllers) read the store stock with the item conditions bound;
        /// the item summary compares the bounds with an item's total.
        /// </summary>
        [Fact]
        public void TryStockSummaries_ReadStoreStockWithConditions()
        {
            JObject Data(string gridFlag) => JObject.FromObject(new { rows = 20, page = 1, gridFlag, branch_area = "01", item_name = "T", stock_great = "0" });
            GridResponseDTO<RptTryStockQueryStockSummaryDTO> store = null;
            GridResponseDTO<RptTryStockQueryItemStockSummaryDTO> item = null;

            string log = _sql.LogOf(() => store = new RptTryStockQueryStockSummaryController().Query(Data("RptTryStockQueryStockSummary")));
            string items = _sql.LogOf(() => item = new RptTryStockQueryItemStockSummaryController().Query(Data("RptTryStockQueryItemStockSummary")));

            Assert.True(store.success, store.message);
            Assert.True(item.success, item.message);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("FROM t_im_branch_stock s"));
            Assert.Contains("br.branch_clsno LIKE @branch_area", query);
            Assert.Contains("@branch_area=N'01%'", query);
            Assert.Contains("s.stock_qty > @stock_great", query);
            Assert.Contains("@item_name=N'T%'", query);
            string itemQuery = items.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("FROM t_im_branch_stock s"));
            Assert.Contains("HAVING 1=1 AND SUM(s.stock_qty) > @stock_great", itemQuery);
            Assert.DoesNotContain("@branch_area", itemQuery);
        }

        /// <summary>
        /// The delivery-return (CH) sheets' list filtered by a sending branch shorter or longer than four characters
        /// answers, the whole number matched as the start of the sheet's branch.
        /// </summary>
        [Fact]
        public void CHSheets_QueryOrders_FiltersBySendingBranchOfAnyLength()
        {
            foreach (string branch in new[] { "00", "000101" })
            {
                GridResponseDTO<CHOrderDTO> res = null;

                string log = _sql.LogOf(() => res = new CHController().QueryOrders(JObject.FromObject(new { rows = 20, page = 1, approved = "ALL", sendBranchNo = branch })));

                Assert.True(res.success, res.message);
                Assert.Contains(log.Split('\n'), l => l.Contains("[t_im_sheet_master]") && l.Contains("N'" + branch) && !l.Contains("SUBSTRING("));
            }
        }

        /// <summary>
        /// Agreeing to a TA sheet the database doesn't hold as approved is refused with the code's own message, whatever
        /// approved flag the request's master carries.
        /// </summary>
        [Fact]
        public void TASheet_AgreeToAnUnapprovedSheet_IsRefused()
        {
            var data = JObject.FromObject(new { master = new { sheet_no = "TA000124010001", isApproved = true, other_appr_flag = "1" } });

            var res = new TAController().AgreeOrDisagreeSheet(data);

            Assert.False(res.success);
            Assert.Equal("请先审核单据，才可以进行同意和不同意操作！", res.message);
        }

        /// <summary>
        /// Without the stock-only filter the distribution guide prices each barcode from its item, which a barcode
        /// without stock at the shipping branch also has.
        /// </summary>
        [Fact]
        public void DistributionGuide_AllBarcodes_PricesFromTheItem()
        {
            string log = _sql.LogOf(() => new DistributionGuideController().Query(JObject.FromObject(new { outBranch = "0000", inBranches = new[] { "0001" } })));

            Assert.Contains("dbo.fn_get_item_price_base(b.item_no, @branch_no, '2') AS sale_price", log);
        }
    }
}
