using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Fim;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Fim
{
    /// <summary>
    /// Finance sheets and reports through their application services, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class FinanceTests
    {
        private readonly SqlStandIn _sql;

        public FinanceTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        /// <summary>The statements a save sent: the inserts of the given tables lie between BEGIN and COMMIT.</summary>
        internal static string[] AssertOneTransaction(string log, string tablePrefix, int inserts)
        {
            string[] sql = log.Split('\n');
            int begin = Array.FindIndex(sql, l => l.Contains("BEGIN TRANSACTION"));
            int commit = Array.FindIndex(sql, l => l.Contains("COMMIT TRANSACTION"));
            int[] at = Enumerable.Range(0, sql.Length).Where(i => sql[i].Contains("INSERT [dbo].[" + tablePrefix)).ToArray();
            Assert.Equal(inserts, at.Length);
            Assert.True(begin >= 0 && begin < at.First() && at.Last() < commit, log);
            return sql;
        }

        /// <summary>
        /// Approving a charge sheet the database doesn't hold is refused with the sheet's number, and nothing is updated.
        /// </summary>
        [Fact]
        public void ChargeSheet_ApproveUnknown_IsRefusedWithoutUpdate()
        {
            string err = null;
            FCMasterDTO approved = null;

            string log = _sql.LogOf(() => approved = new FCAppService().ApproveSheet(new FCMasterDTO { sheet_no = "FC00012401010001" },
                new List<FCDetailDTO>(), "1001", "test", "0001", "总部", ref err));

            Assert.Null(approved);
            Assert.Equal("单据FC00012401010001不存在", err);
            Assert.DoesNotContain("UPDATE [dbo].[t_fm_charge_master]", log);
        }

        /// <summary>
        /// Deleting an HB charge sheet the database doesn't hold is refused with the sheet's number, and nothing is
        /// deleted.
        /// </summary>
        [Fact]
        public void HBChargeSheet_DeleteUnknown_IsRefusedWithoutDelete()
        {
            string err = null;

            string log = _sql.LogOf(() => Assert.False(new HBAppService().DeleteSheet("HB00012401010001", "1001", "0001", ref err)));

            Assert.Equal("单据HB00012401010001不存在", err);
            Assert.DoesNotContain("DELETE", log);
        }

        /// <summary>
        /// The payable detail report's Query, through its controller, sends the supplier's open account entries
        /// filtered by the request's conditions.
        /// </summary>
        [Fact]
        public void PayableDetailReport_SendsOpenEntriesOfTheSupplier()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptSupplierFundsQueryAccountsPayableDetail", sup_no = "S01", branch_no = "0001", memo = "月结" });
            GridResponseDTO<RptSupplierFundsQueryAccountsPayableDetailDTO> res = null;

            string log = _sql.LogOf(() => res = new RptSupplierFundsQueryAccountsPayableDetailController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Single(l => l.Contains("FROM t_fm_recpay_flow") && l.Contains("ROW_NUMBER"));
            Assert.Contains("t_fm_recpay_flow.should_amt<>(t_fm_recpay_flow.already_amt+isnull(t_fm_recpay_flow.already_amt2,0))", query);
            Assert.Contains("AND t_fm_recpay_flow.supcust_no = @sup_no", query);
            Assert.Contains("@sup_no=N'S01'", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.Contains("@memo=N'月结%'", query);
        }

        /// <summary>
        /// The joint-sale report's Query sends the till-sale lines of t_im_flow summed per store, supplier, item and
        /// rate, filtered by the request's conditions.
        /// </summary>
        [Fact]
        public void JointSaleReport_SendsTheTillSalesOfTheConditions()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptJointSale", beginDate = "2024-01-01", endDate = "2024-01-31",
                branch_no = "0001", sup_no = "S01", item_no = "I", sup_sale_way = "C" });
            GridResponseDTO<RptJointSaleDTO> res = null;

            string log = _sql.LogOf(() => res = new RptJointSaleController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Single(l => l.Contains("FROM t_im_flow") && l.Contains("ROW_NUMBER"));
            Assert.Contains("GROUP BY t_im_flow.branch_no, t_im_flow.supcust_no, t_im_flow.item_no, t_im_flow.sup_ly_rate", query);
            Assert.Contains("AND t_im_flow.sup_sale_way = @sup_sale_way", query);
            Assert.Contains("@endDate='2024-01-31 23:59:59.000', @branch_no=N'0001%', @item_no=N'I%', @sup_no=N'S01%', @sup_sale_way=N'C'", query);
        }

        /// <summary>
        /// The price-guide query sent with null dates and type runs the search with the defaults (1900-01-01, type 0).
        /// </summary>
        [Fact]
        public void PriceGuideQuery_NullDatesAndType_RunsWithTheDefaults()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, voucher_no = "", begin_date = (DateTime?)null, end_date = (DateTime?)null, kb_type = (int?)null });
            GridResponseDTO<KBGuideItemDTO> res = null;

            string log = _sql.LogOf(() => res = new KBGuideController().QueryGuideItemData(data));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Single(l => l.Contains("exec pr_kbItem_searchData"));
            Assert.Contains("@begin_date='1900-01-01", query);
            Assert.Contains("@kb_type=0", query);
        }

        /// <summary>
        /// The maturity report's open entries leave out those that the received amount and the discount (already_amt2)
        /// settle.
        /// </summary>
        [Fact]
        public void MaturityReport_OpenEntries_CountTheDiscountAsReceived()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptCustomerFundsQueryMaturityAccount", resFrom = "1" });
            GridResponseDTO<RptCustomerFundsQueryMaturityAccountDTO> res = null;

            string log = _sql.LogOf(() => res = new RptCustomerFundsQueryMaturityAccountController().Query(data));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Single(l => l.Contains("FROM") && l.Contains("t_fm_recpay_flow") && l.Contains("ROW_NUMBER"));
            Assert.Contains("ISNULL(t_fm_recpay_flow.already_amt,0) + ISNULL(t_fm_recpay_flow.already_amt2,0)", query);
        }

        /// <summary>
        /// A store's operator gets the customer funds summary of his store only: its settlement sheets (by the sheet's
        /// branch_flag) as well as its prepayments.
        /// </summary>
        [Fact]
        public void CustomerFundsSummary_StoreOperator_SeesOnlyHisStoresRowsOfBothKinds()
        {
            TestSession.LogIn("2001", "0001");
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptCustomerFundsQuerySummary" });
            GridResponseDTO<RptCustomerFundsQuerySummaryDTO> res = null;

            string log = _sql.LogOf(() => res = new RptCustomerFundsQuerySummaryController().Query(data));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Single(l => l.Contains("t_fm_recpay_master a") && l.Contains("ROW_NUMBER"));
            Assert.Contains("AND left(a.branch_flag,4)='0001'", query);
            Assert.Contains("AND left(a.branch_no,4)='0001'", query);
        }

        /// <summary>
        /// The finance sheet lists, asked for without the approval flag, list sheets of either state.
        /// </summary>
        [Fact]
        public void SheetLists_WithoutApprovalFlag_AreListed()
        {
            var data = JObject.FromObject(new { rows = 10, page = 1 });
            BaseResponseDTO[] res = null;

            _sql.LogOf(() => res = new BaseResponseDTO[] {
                new DXController().QueryOrders(data), new FCController().QueryOrders(data), new FGController().QueryOrders(data),
                new LYController().QueryOrders(data), new RCController().QueryOrders(data), new ZPController().QueryOrders(data),
                new DPController().QueryOrders(data) });

            Assert.All(res, r => Assert.True(r.success, r.message));
        }
    }
}
