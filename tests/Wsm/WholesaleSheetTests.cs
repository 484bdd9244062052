using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Wsm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Wsm
{
    /// <summary>
    /// Wholesale sheets saved through their controllers in process, behind the licence (an operator logged
    /// in), against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class WholesaleSheetTests
    {
        private readonly SqlStandIn _sql;

        public WholesaleSheetTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// A wholesale order (a clothing business sheet) saved through its controller is numbered for the operator's
        /// branch and inserts master and lines in one transaction.
        /// </summary>
        [Fact]
        public void WholesaleOrder_SaveNew_InsertsInOneTransaction()
        {
            TestSession.LogIn("1001", "0001");
            var data = JObject.FromObject(new
            {
                master = new { cust_no = "C01", branch_no = "0001", oper_id = "1001" },
                details = new[] { new { row_id = 1, item_no = "1001", real_qty = 2m, price = 5m, sub_amt = 10m } }
            });
            SaveResponseDTO<SOMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new SOController().SaveSheet(data));

            Assert.True(res.success, res.message);
            Assert.StartsWith("SO0001", res.master.sheet_no);
            Fim.FinanceTests.AssertOneTransaction(log, "t_wm_sheet_", 2);
        }
    }
}
