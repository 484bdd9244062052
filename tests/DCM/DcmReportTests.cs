using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.DCM;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.DCM
{
    /// <summary>
    /// Distribution (DCM) reports through their controllers, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class DcmReportTests
    {
        private readonly SqlStandIn _sql;

        public DcmReportTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        /// <summary>
        /// A filter the client cleared (sent as JSON null) is left out of the branch profit report, which still
        /// answers with its grid.
        /// </summary>
        [Fact]
        public void BranchProfitReport_ClearedFilter_IsLeftOut()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptBranchProfit", beginDate = "2024-01-01", branch_no = (string)null });
            GridResponseDTO<RptBranchProfitDTO> res = null;

            string log = _sql.LogOf(() => res = new RptBranchProfitController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.DoesNotContain("@branch_no", log);
        }

        /// <summary>
        /// The branch picker of the replenishment summary pages its branches with the total count of matches.
        /// </summary>
        [Fact]
        public void ReplenishTraceSumBranches_Paged_GiveTheTotalCount()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, tradeType = "", filterTradeType = "", clsNo = "" });

            var res = new RptReplenishTraceSumController().QueryBranches(data);

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.Equal(0, res.total);
        }

        /// <summary>
        /// The direct-delivery warehouse report filters an item on the sheet lines, which hold the item.
        /// </summary>
        [Fact]
        public void DirectDeliveryWarehouseReport_FiltersTheItemOnTheSheetLines()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptDirectDeliveryQueryWarehouse", beginDate = "2024-01-01", item_no = "A01" });
            GridResponseDTO<RptDirectDeliveryQueryWarehouseDTO> res = null;

            string log = _sql.LogOf(() => res = new RptDirectDeliveryQueryWarehouseController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Contains("b.item_no LIKE @item_no", log);
            Assert.DoesNotContain("a.item_no LIKE", log);
        }

        /// <summary>
        /// The DO sheet trace report's totals count each DO sheet's quantity and amount once, however many DI sheets
        /// received it.
        /// </summary>
        [Fact]
        public void DOSheetTraceTotals_CountEachDOSheetOnce()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptDOSheetTraceState", beginDate = "2024-01-01" });
            GridResponseDTO<RptDOSheetTraceStateDTO> res = null;

            string log = _sql.LogOf(() => res = new RptDOSheetTraceStateController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Contains("do_row_no = ROW_NUMBER() OVER ( PARTITION BY t_im_sheet_master.sheet_no", log);
            Assert.Contains("SUM(CASE WHEN do_row_no = 1 THEN sheet_amt ELSE 0 END) AS sheet_amt", log);
        }

        /// <summary>
        /// The store-item replenishment report's delivery half lists its columns in the order of the request half,
        /// which the UNION pairs by position.
        /// </summary>
        [Fact]
        public void ReplenishTraceStoreBranchItem_DeliveryColumnsFollowTheRequestColumns()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptReplenishTraceStoreBranchItem" });
            GridResponseDTO<RptReplenishTraceStoreBranchItemDTO> res = null;

            string log = _sql.LogOf(() => res = new RptReplenishTraceStoreBranchItemController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Contains("item_picture=max(c.item_picture)", log);
            Assert.DoesNotMatch(@"c\.item_brand , ---品牌\s+item_picture=max", log);
        }

        /// <summary>
        /// The DO replenishment report merges one item's deliveries to a store's sub-locations into one row per
        /// four-character store, as its stock half does.
        /// </summary>
        [Fact]
        public void ReplenishTraceDO_GroupsDeliveriesByTheStorePrefix()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptReplenishTraceDO" });
            GridResponseDTO<RptReplenishTraceDODTO> res = null;

            string log = _sql.LogOf(() => res = new RptReplenishTraceDOController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Matches(@"group by DO_d\.item_no ,\s+left\(DO_m\.d_branch_no,4\),", log);
        }

        /// <summary>
        /// A store's operator sees in the store-brand report the AP sheets of his store, tested on the same column as
        /// the other logins.
        /// </summary>
        [Fact]
        public void ReplenishTraceStoreBrand_StoreOperator_SeesTheAPSheetsOfHisStore()
        {
            TestSession.LogIn("2001", "0001");
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptReplenishTraceStoreBrand" });
            GridResponseDTO<RptReplenishTraceStoreBrandDTO> res = null;

            string log = _sql.LogOf(() => res = new RptReplenishTraceStoreBrandController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Contains("(trans_no='AP' and substring(aa.d_branch_no,1,4) = '0001')", log);
        }

        /// <summary>
        /// A store's operator sees in the store-item replenishment report the AP sheets of his store, tested on the same
        /// column as the other logins.
        /// </summary>
        [Fact]
        public void ReplenishTraceStoreBranchItem_StoreOperator_SeesTheAPSheetsOfHisStore()
        {
            TestSession.LogIn("2001", "0001");
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptReplenishTraceStoreBranchItem" });

            string log = _sql.LogOf(() => new RptReplenishTraceStoreBranchItemController().Query(data));

            Assert.Contains("(trans_no='AP' and left(aa.d_branch_no,4) = '0001')", log);
        }

        /// <summary>
        /// The store-brand report filtered by a category takes its sub-categories too, as the other trace reports do.
        /// </summary>
        [Fact]
        public void ReplenishTraceStoreBrand_Category_TakesItsSubCategories()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptReplenishTraceStoreBrand", item_clsno = "01" });
            GridResponseDTO<RptReplenishTraceStoreBrandDTO> res = null;

            string log = _sql.LogOf(() => res = new RptReplenishTraceStoreBrandController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Contains("c.item_clsno LIKE @item_clsno", log);
            Assert.Contains("@item_clsno=N'01%'", log);
        }

        /// <summary>
        /// The branch lookup of the replenishment state report takes the status sent in the request, as its paged
        /// branch list does: status "1" lets a store's operator see the branches of trade type 0 and 2 as well.
        /// </summary>
        [Fact]
        public void ReplenishTraceStateBranchLookup_TakesTheRequestedStatus()
        {
            TestSession.LogIn("2001", "0001").TradeType = "0";
            var data = JObject.FromObject(new { id = "01", tradeType = "", filterTradeType = "", clsNo = "", status = "1" });

            string log = _sql.LogOf(() => new RptReplenishTraceStateController().QueryBranchById(data));

            Assert.Contains("N'2' = [Extent1].[trade_type]", log);
        }
    }
}
