using System.Linq;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.DCM;
using EVMETOR.ESHOP5.WebApi.Pur;
using EVMETOR.ESHOP5.WebApi.Rpt;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Core
{
    /// <summary>
    /// The application-service bases (item queries, report generation) through the controllers that use them, in
    /// process behind the licence, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class CoreServiceTests
    {
        private readonly SqlStandIn _sql;

        public CoreServiceTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// A receipt's item look-up for a warehouse with places asked sends one item query that reads the warehouse's
        /// stock and cost, its store's branch prices and the places, with the warehouse and store bound as parameters.
        /// </summary>
        [Fact]
        public void ReceiptItemLookUp_ReadsStockPricesAndPlacesOfTheStore()
        {
            var gvar = TestSession.LogIn("1001", "0001");
            gvar.TradeType = "0";
            gvar.BranchHeader = "0000";
            GetItemsResponseDTO<PIItemDTO> res = null;

            string log = _sql.LogOf(() => res = new PIController().GetItems(JObject.FromObject(new { branchNo = "000101", itemNo = "1001", requirePlace = "1" })));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Single(l => l.Contains("[t_im_branch_stock]"));
            Assert.Contains("[avg_cost]", query);
            Assert.Contains("[t_pc_branch_price]", query);
            Assert.Contains("[vip_price]", query);
            Assert.Contains("[t_im_stock_target]", query);
            Assert.Contains("[place_name]", query);
            Assert.Contains("=N'000101'", query);
            Assert.Contains("=N'0001'", query);
        }

        /// <summary>
        /// The delivery request's item look-up (the first commit's DY rules on the base query) answers the empty
        /// database's "not found" instead of failing on its item-type test.
        /// </summary>
        [Fact]
        public void DeliveryRequestItemLookUp_AnswersNotFound()
        {
            TestSession.LogIn("1001", "0001");

            var res = new DYController().GetItems(JObject.FromObject(new { branchNo = "000101", itemNo = "1001" }));

            Assert.True(res.success, res.message);
            Assert.Equal(0, res.itemCount);
            Assert.Contains("1001", res.message);
        }

        /// <summary>
        /// Generating a sale-price report runs its procedure with every parameter the statement names bound, the paging
        /// and sum flags that only the report's own query gives as NULL.
        /// </summary>
        [Fact]
        public void SalePriceReportCreate_BindsEveryParameterTheProcedureNames()
        {
            TestSession.LogIn("1001", "0001");
            BaseResponseDTO res = null;

            string log = _sql.LogOf(() => res = new RptSalePriceBrandController().Create(JObject.FromObject(new { beginDate = "2024-01-01", endDate = "2024-01-31", split_saleprice = 10 })));

            Assert.True(res.success, res.message);
            string exec = log.Split('\n').Single(l => l.Contains("pr_rpt_item_prcspt_analyse"));
            Assert.Contains("@sumFlag=NULL", exec);
            Assert.Contains("@beginPosition=NULL", exec);
            Assert.Contains("@endPosition=NULL", exec);
        }
    }
}
