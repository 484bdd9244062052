using System.Linq;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Pur;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Pur
{
    /// <summary>
    /// Purchase sheets saved through their controllers in process, behind the licence (an operator logged
    /// in), against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class PurchaseSheetTests
    {
        private readonly SqlStandIn _sql;

        public PurchaseSheetTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// A purchase order saved through its controller is numbered for the operator's branch and inserts master and
        /// lines in one transaction.
        /// </summary>
        [Fact]
        public void PurchaseOrder_SaveNew_InsertsInOneTransaction()
        {
            TestSession.LogIn("1001", "0001");
            var data = JObject.FromObject(new
            {
                master = new { sup_no = "S01", branch_no = "0001", oper_id = "1001" },
                details = new[] { new { row_id = 1, item_no = "1001", real_qty = 2m, price = 5m, sub_amt = 10m } }
            });
            SaveResponseDTO<POMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new POController().SaveSheet(data));

            Assert.True(res.success, res.message);
            Assert.StartsWith("PO0001", res.master.sheet_no);
            Fim.FinanceTests.AssertOneTransaction(log, "t_pm_sheet_", 2);
        }

        /// <summary>
        /// The return sheet's item picker needs rows; picking by class sends the purchase item query with the class,
        /// the warehouse and the (empty) code bound as parameters.
        /// </summary>
        [Fact]
        public void ReturnSheet_LoadSelectItems_NeedsRowsAndPicksByClass()
        {
            var gvar = TestSession.LogIn("1001", "0001");
            gvar.TradeType = "0";
            gvar.BranchHeader = "0000";
            var data = JObject.FromObject(new { page = 1, id = "01", type = "cls", branchNo = "000101" });
            Assert.Equal(string.Format(Message.ArgNull, "rows"), new RTController().LoadSelectItems((JObject)data.DeepClone()).message);
            data["rows"] = 20;
            GridResponseDTO<RTItemDTO> res = null;

            string log = _sql.LogOf(() => res = new RTController().LoadSelectItems(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Single(l => l.Contains("from t_bd_item_info ii"));
            Assert.Contains("and ii.item_clsno like @id + '%'", query);
            Assert.Contains("@id=N'01'", query);
            Assert.Contains("@branchno=N'000101'", query);
            Assert.Contains("@itemno=N'%%'", query);
        }

        /// <summary>
        /// A receipt line's licence picture is looked up by sheet and item; with none stored the answer carries the
        /// line alone.
        /// </summary>
        [Fact]
        public void Receipt_GetLicence_LooksUpTheLine()
        {
            TestSession.LogIn("1001", "0001");
            LicenceResponseDTO res = null;

            string log = _sql.LogOf(() => res = new PIController().GetLicence(JObject.FromObject(new { sheet_no = "PI00012401010001", item_no = "1001" })));

            Assert.True(res.success, res.message);
            Assert.Equal("PI00012401010001", res.row.sheet_no);
            Assert.Equal("1001", res.row.item_no);
            Assert.Contains("from t_bd_licence_info l", log);
            Assert.Contains("@sheet_no=N'PI00012401010001'", log);
        }

        /// <summary>
        /// A receipt saved through its controller records the logged-in operator as its creator, whatever the page
        /// sends in the master.
        /// </summary>
        [Fact]
        public void Receipt_SaveNew_RecordsTheLoggedInOperatorAsCreator()
        {
            TestSession.LogIn("1001", "0001");
            var data = JObject.FromObject(new
            {
                master = new { sup_no = "S01", branch_no = "0001" },
                details = new[] { new { row_id = 1, item_no = "1001", real_qty = 2m, price = 5m, sub_amt = 10m } }
            });
            SaveResponseDTO<PIMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new PIController().SaveSheet(data));

            Assert.True(res.success, res.message);
            string insert = log.Split('\n').Single(l => l.Contains("INSERT [dbo].[t_pm_sheet_master]"));
            Assert.Contains("[oper_date], [oper_id]) VALUES (", insert);
            Assert.Contains(", @9, @10)", insert);
            Assert.Contains("@10=N'1001'", insert);
        }
    }
}
