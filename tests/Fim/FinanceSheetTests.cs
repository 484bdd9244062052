using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Fim;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Fim
{
    /// <summary>
    /// Finance sheets saved through their controllers in process, behind the licence (an operator logged
    /// in), against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class FinanceSheetTests
    {
        private readonly SqlStandIn _sql;

        public FinanceSheetTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// Saving a new charge sheet through its controller numbers it for the operator's branch, totals its lines
        /// and inserts master and lines in one transaction.
        /// </summary>
        [Fact]
        public void ChargeSheet_SaveNew_InsertsMasterAndLinesInOneTransaction()
        {
            TestSession.LogIn("1001", "0001");
            var data = JObject.FromObject(new
            {
                master = new { sup_no = "S01", branch_no = "0001", oper_id = "1001", inout_flag = 1 },
                details = new[] { new { row_id = 1, charge_no = "01", sub_amt = 12.5m }, new { row_id = 2, charge_no = "02", sub_amt = 7.5m } }
            });
            SaveResponseDTO<FCMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new FCController().SaveSheet(data));

            Assert.True(res.success, res.message);
            Assert.StartsWith("FC0001" + DateTime.Now.ToString("yyMMdd"), res.master.sheet_no);
            Assert.Equal(20m, res.master.sheet_amt);
            string[] sql = FinanceTests.AssertOneTransaction(log, "t_fm_charge_", 3);
            Assert.Contains(sql, l => l.Contains("INSERT [dbo].[t_fm_charge_detail]") && l.Contains("=12.5000"));
        }

        /// <summary>
        /// A rebate sheet (a business sheet) saved through its controller inserts master and lines in one transaction;
        /// without details the controller answers which argument is missing.
        /// </summary>
        [Fact]
        public void RebateSheet_SaveNew_InsertsInOneTransaction()
        {
            TestSession.LogIn("1001", "0001");
            var data = JObject.FromObject(new
            {
                master = new { supcust_no = "S01", branch_no = "0001", oper_id = "1001" },
                details = new[] { new { row_id = 1, item_no = "1001", kb_qty = 2m, kb_amt = 3m, sub_amt = 6m } }
            });
            SaveResponseDTO<KBMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new KBController().SaveSheet(data));

            Assert.True(res.success, res.message);
            Assert.StartsWith("KB0001", res.master.sheet_no);
            FinanceTests.AssertOneTransaction(log, "t_kb_sheet_", 2);
            SaveResponseDTO<KBMasterDTO> missing = new KBController().SaveSheet(JObject.FromObject(new { master = new { branch_no = "0001" } }));
            Assert.False(missing.success);
            Assert.Equal(string.Format(Message.ArgNull, "details"), missing.message);
        }

        /// <summary>
        /// Choosing a supplier on a consignment settlement sheet loads his till-sale lines of consignment (B) and
        /// rate-consignment (F) in the store and dates asked that no settlement sheet holds yet; without a supplier
        /// the controller answers which argument is missing.
        /// </summary>
        [Fact]
        public void ConsignmentSheet_LoadsTheSuppliersUnsettledConsignmentSales()
        {
            TestSession.LogIn("1001", "0001");
            GridResponseDTO<DXDetailDTO> res = null;

            string log = _sql.LogOf(() => res = new DXController().GetDXDTOBySelectedSupcustNo(JObject.FromObject(
                new { supcustNo = "S01", branchNo = "0001", startDate = "2024-01-01", endDate = "2024-01-31" })));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Single(l => l.Contains("FROM t_im_flow"));
            Assert.Contains("NOT EXISTS (SELECT 1 FROM t_fm_recpay_ly_detail WHERE t_fm_recpay_ly_detail.flow_id = t_im_flow.flow_id)", query);
            Assert.Contains("@supcust_no=N'S01', @sale_way0=N'B', @sale_way1=N'F'", query);
            Assert.Contains("@start_date='2024-01-01 00:00:00.000', @end_date='2024-02-01 00:00:00.000', @branch_no=N'0001%'", query);
            GridResponseDTO<DXDetailDTO> missing = new DXController().GetDXDTOBySelectedSupcustNo(JObject.FromObject(
                new { branchNo = "0001", startDate = "2024-01-01", endDate = "2024-01-31" }));
            Assert.False(missing.success);
            Assert.Equal(string.Format(Message.ArgNull, "supcustNo"), missing.message);
        }

        /// <summary>
        /// On a joint-operation settlement sheet, all stores (ALL) are the stores of the operator's head office, and
        /// only the supplier's joint-operation (C) lines are loaded.
        /// </summary>
        [Fact]
        public void JointSheet_AllStores_LoadsTheHeadOfficesStoresJointSales()
        {
            TestSession.LogIn("1001", "0001").BranchHeader = "0000";
            GridResponseDTO<LYDetailDTO> res = null;

            string log = _sql.LogOf(() => res = new LYController().GetDXDTOBySelectedSupcustNo(JObject.FromObject(
                new { supcustNo = "S02", branchNo = "ALL", startDate = "2024-02-01", endDate = (string)null })));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Single(l => l.Contains("FROM t_im_flow"));
            Assert.Contains("LEFT(t_im_flow.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_header = @branch_header", query);
            Assert.Contains("@supcust_no=N'S02', @sale_way0=N'C', @start_date='2024-02-01 00:00:00.000', @branch_header=N'0000'", query);
            Assert.DoesNotContain("@end_date", query);
        }

        /// <summary>
        /// Choosing a member on a receipt voucher first looks for an unapproved voucher of his, then loads the approved
        /// milk-delivery lines of his card that aren't paid yet, in the chosen store.
        /// </summary>
        [Fact]
        public void MemberReceipt_LoadsTheUnpaidDeliveryLinesOfTheCard()
        {
            TestSession.LogIn();
            GridResponseDTO<RVDetailDTO> res = null;

            string log = _sql.LogOf(() => res = new RVController().GetRvDtoBySelectedVipId(JObject.FromObject(new { vipId = "V001", branchNo = "0001" })));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string[] sql = log.Split('\n');
            Assert.Contains(sql, l => l.Contains("[t_fm_recpay_master]") && l.Contains("N'RV' = ") && l.Contains("=N'V001'"));
            string lines = sql.Single(l => l.Contains("[t_wm_sheet_detail_extension]"));
            Assert.Contains("N'1' = ", lines);
            Assert.Contains("=N'V001'", lines);
            Assert.Contains("N'0001%'", lines);
        }

        /// <summary>
        /// Building from the price-change guide makes one sheet per store and supplier for the stores asked for, totals
        /// its lines and books the supplier's payable, all in one transaction.
        /// </summary>
        [Fact]
        public void PriceGuide_BuildsOneSheetPerStoreAndSupplier_AndBooksThePayable()
        {
            TestSession.LogIn("1001", "0001");
            var data = JObject.FromObject(new
            {
                rows = 20, page = 1, voucher_no = "PC00012401010001", branch_list = new[] { "0001" },
                list = new[]
                {
                    new { row_id = 1, branch_no = "0001", supcust_no = "S01", item_no = "I1", old_price = 10m, new_price = 8m, kb_qty = 3m, kb_amt = 6m },
                    new { row_id = 2, branch_no = "0001", supcust_no = "S01", item_no = "I2", old_price = 5m, new_price = 4m, kb_qty = 2m, kb_amt = 2m },
                    new { row_id = 3, branch_no = "0002", supcust_no = "S01", item_no = "I3", old_price = 5m, new_price = 4m, kb_qty = 1m, kb_amt = 1m }
                }
            });
            GridResponseDTO<KBGuideOrderDTO> res = null;

            string log = _sql.LogOf(() => res = new KBGuideController().QueryGuideBuildKB(data));

            Assert.True(res.success, res.message);
            KBGuideOrderDTO sheet = Assert.Single(res.rows);
            Assert.StartsWith("KB0001", sheet.sheet_no);
            Assert.Equal(8m, sheet.sheet_amt);
            string[] sql = FinanceTests.AssertOneTransaction(log, "t_kb_sheet_", 3);
            Assert.Contains(sql, l => l.Contains("INSERT [dbo].[t_fm_recpay_flow]") && l.Contains("=-8"));
            Assert.DoesNotContain("N'I3'", log);
        }

        /// <summary>
        /// The supplier statement's footer totals its lines' amounts: lines of 100 and 40 give 140.
        /// </summary>
        [Fact]
        public void SupplierStatement_Footer_TotalsTheLinesAmounts()
        {
            List<DPDetailDTO> footer = new DPAppService().GetFooterDTO(new List<DPDetailDTO> { new DPDetailDTO { sheet_amt = 100m }, new DPDetailDTO { sheet_amt = 40m } });

            Assert.Equal(140m, footer.Single().sheet_amt);
        }

        /// <summary>
        /// Approving a rebate sheet totals its lines for the supplier's payable, a line without quantity (so without
        /// amount) counting as 0: lines of 60 and none give 60.
        /// </summary>
        [Fact]
        public void RebateSheet_Approve_TotalsALineWithoutAmountAsZero()
        {
            var master = new t_kb_sheet_master();

            new RebateSheetService().Approving(master, new List<t_kb_sheet_detail> { new t_kb_sheet_detail { kb_amt = 60m }, new t_kb_sheet_detail() });

            Assert.Equal(60m, master.sheet_amt);
        }

        /// <summary>
        /// Scanning a rebate line for an item with no purchase price (none in the empty database) takes 0 as its new price.
        /// </summary>
        [Fact]
        public void RebateSheet_ScannedItemWithoutPrice_TakesZeroAsNewPrice()
        {
            var line = new KBDetailDTO { item_no = "I1" };

            new RebateSheetService().Pricing(line);

            Assert.Equal(0m, line.new_price);
        }

        /// <summary>The rebate sheet service with its approval and price steps open to the cases above.</summary>
        private class RebateSheetService : KBAppService
        {
            public void Approving(t_kb_sheet_master master, List<t_kb_sheet_detail> details) { string err = null; BeforeApprove(master, details, "1001", "0001", ref err); }
            public void Pricing(KBDetailDTO line) { CompletePriceInfo(line, "0001", new Dictionary<string, object> { { "supplyNo", "S01" } }, "1001", "0001"); }
        }
    }
}
