using System.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Rtm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Rtm
{
    /// <summary>
    /// Retail (Rtm) sheets through their controllers, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class RtmSheetControllerTests
    {
        private readonly SqlStandIn _sql;

        public RtmSheetControllerTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// The expense sheets' list keeps to AO sheets, the unapproved ones and those above the amount asked for, and
        /// an operator at a store to that store's sheets.
        /// </summary>
        [Fact]
        public void ExpenseSheets_QueryOrders_FiltersByTypeApprovalAmountAndStore()
        {
            TestSession.LogIn("1002", "0001");
            var data = JObject.FromObject(new { rows = 20, page = 1, approved = false, sheetAmt = "100" });
            GridResponseDTO<AOOrderDTO> res = null;

            string log = _sql.LogOf(() => res = new AOController().QueryOrders(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Last(l => l.Contains("FROM [dbo].[t_fm_cash_master] AS [Extent1]"));
            Assert.Contains("(N'AO' = [Extent1].[trans_no])", query);
            Assert.Contains("NOT ((N'1' = [Extent1].[approve_flag])", query);
            Assert.Contains("([Extent1].[branch_no] = @p__linq__0)", query);
            Assert.Contains("([Extent1].[sheet_amount] > @p__linq__1)", query);
            Assert.Contains("@p__linq__0=N'0001', @p__linq__1=100", query);
        }

        /// <summary>
        /// A payment-in sheet saved without its lines answers which argument is missing; deleting one the database
        /// doesn't hold fails without deleting anything.
        /// </summary>
        [Fact]
        public void PayInSheet_SaveWithoutLinesAndDeleteUnknown_AreRefused()
        {
            TestSession.LogIn();
            var controller = new JKController();
            SaveResponseDTO<JKMasterDTO> saved = null;
            DeleteResponseDTO deleted = null;

            string log = _sql.LogOf(() =>
            {
                saved = controller.SaveSheet(JObject.FromObject(new { master = new { branch_no = "0001" } }));
                deleted = controller.DeleteSheet(JObject.FromObject(new { sheetNoList = new[] { "JK000124010001" } }));
            });

            Assert.False(saved.success);
            Assert.Equal(string.Format(Message.ArgNull, "details"), saved.message);
            Assert.False(deleted.success);
            Assert.DoesNotContain(log.Split('\n'), l => l.Contains("DELETE") || l.Contains("INSERT"));
        }

        /// <summary>
        /// A payment-in sheet's look-up for a supplier (controller) takes the supplier statement's look-up: no
        /// unapproved statement, then the supplier's unsettled flows of the store, none in an empty database.
        /// </summary>
        [Fact]
        public void PayInSheet_SupplierLookUp_ReadsTheSuppliersOpenFlows()
        {
            TestSession.LogIn();
            GridResponseDTO<JKDetailDTO> res = null;

            string log = _sql.LogOf(() => res = new JKController().GetDPDTOBySelectedSupcustNo(JObject.FromObject(new { supcustNo = "S01", branchNo = "0001" })));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.Contains(log.Split('\n'), l => l.Contains("[t_fm_recpay_gx_master]") && l.Contains("N'S01'"));
            Assert.Contains(log.Split('\n'), l => l.Contains("[t_fm_recpay_flow]") && l.Contains("N'S01'") && l.Contains("N'0001'"));
        }

        /// <summary>
        /// The payment-in sheet's cashier picker without the optional status lists the store's cashiers.
        /// </summary>
        [Fact]
        public void PayInSheet_CashiersWithoutStatus_AreListed()
        {
            TestSession.LogIn();
            GridResponseDTO<EVMETOR.ESHOP5.Application.Common.CashierDTO> res = null;

            string log = _sql.LogOf(() => res = new JKController().QueryCashiers(JObject.FromObject(new { rows = 20, page = 1, branch_no = "0001" })));

            Assert.True(res.success, res.message);
            Assert.Contains(log.Split('\n'), l => l.Contains("[t_sys_operator]") && l.Contains("N'0001'"));
        }
    }
}
