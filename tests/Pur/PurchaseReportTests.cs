using System.Linq;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Pur;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Pur
{
    /// <summary>
    /// Purchasing reports through their controllers, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class PurchaseReportTests
    {
        private readonly SqlStandIn _sql;

        public PurchaseReportTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        private static JObject Request(string gridFlag, object conditions)
        {
            JObject data = JObject.FromObject(conditions);
            data["rows"] = 20;
            data["page"] = 1;
            data["gridFlag"] = gridFlag;
            return data;
        }

        /// <summary>The purchase-by-item report's Query through its controller; the page's SQL.</summary>
        private string Query(object conditions, string operId, string branchNo)
        {
            TestSession.LogIn(operId, branchNo);
            GridResponseDTO<RptPurchaseItemQueryItemDTO> res = null;
            string log = _sql.LogOf(() => res = new RptPurchaseItemQueryItemController().Query(Request("RptPurchaseItemQueryItem", conditions)));
            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            return log.Split('\n').Single(l => l.Contains("INNER JOIN t_pm_sheet_master") && l.Contains("ROW_NUMBER"));
        }

        /// <summary>
        /// The purchase-by-item report sends the approved PI/RO sheets filtered by the request's conditions; a supplier
        /// picked as "[code]name" is looked up by its code and the item code is a prefix match.
        /// </summary>
        [Fact]
        public void ItemReport_SendsConditionsAsParameters()
        {
            string query = Query(new { beginDate = "2024-01-01", endDate = "2024-01-31", supcust_no = "[S01]供应商一", item_no = "1001" }, "1001", "0000");

            Assert.Contains("t_pm_sheet_master.trans_no = 'PI' OR t_pm_sheet_master.trans_no = 'RO'", query);
            Assert.Contains("AND t_pm_sheet_master.supcust_no = @supcust_no", query);
            Assert.Contains("@supcust_no=N'S01'", query);
            Assert.Contains("AND t_bd_item_info.item_no LIKE @item_no", query);
            Assert.Contains("@item_no=N'1001%'", query);
            Assert.Contains("@beginDate='2024-01-01 00:00:00.000'", query);
            Assert.Contains("@endDate='2024-01-31 23:59:59.000'", query);
            Assert.DoesNotContain("1=2", query);
        }

        /// <summary>
        /// An operator other than the administrator is limited to the branches granted to him; with none (an empty
        /// database) the report asks for no rows at all rather than for every branch.
        /// </summary>
        [Fact]
        public void ItemReport_OperatorWithoutGrantedBranches_GetsNoRows()
        {
            string query = Query(new { beginDate = "2024-01-01" }, "1002", "0000");

            Assert.Contains(" AND 1=2", query);
        }

        /// <summary>
        /// The purchase order status summary (a group report) makes its totals from the request's conditions, then
        /// pages the grid grouped by branch and order.
        /// </summary>
        [Fact]
        public void OrderStatusSummary_GroupReport_MakesTotalsThenReturnsTheGrid()
        {
            JObject data = Request("PurOrderStatusSummary", new { beginDate = "2024-01-01", endDate = "2024-01-31", supcust_no = "S01", order_Status = "1" });
            var controller = new PurOrderStatusSummaryController();
            QueryOneResponseDTO<bool> made = null;
            GridResponseDTO<PurOrderStatusSummaryDTO> grid = null;

            string log = _sql.LogOf(() => { made = controller.CreateReportSum(data); grid = controller.Query(data); });

            Assert.True(made.success, made.message);
            Assert.True(grid.success, grid.message);
            Assert.Empty(grid.rows);
            string mapping = log.Split('\n').First(l => l.Contains("WHERE a.trans_no = 'PO' AND a.approve_flag = '1'"));
            Assert.Contains("AND a.supcust_no LIKE @supcust_no AND a.order_status = '1'", mapping);
            Assert.Contains("@supcust_no=N'S01%'", mapping);
            Assert.Contains("@end_date='2024-01-31 23:59:59.000'", mapping);
        }

        /// <summary>
        /// The purchase-return-by-item report sends the approved RO sheets narrowed by the request's supplier and item,
        /// each a prefix parameter.
        /// </summary>
        [Fact]
        public void ReturnByItemReport_SendsConditionsAsParameters()
        {
            JObject data = Request("RptPurchaseROItemQueryItem", new { beginDate = "2024-01-01", endDate = "2024-01-31", supcust_no = "S01", item_no = "1001" });
            GridResponseDTO<RptPurchaseROItemQueryItemDTO> res = null;

            string log = _sql.LogOf(() => res = new RptPurchaseROItemQueryItemController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Single(l => l.Contains("t_pm_sheet_master.trans_no = 'RO'") && l.Contains("ROW_NUMBER"));
            Assert.Contains("AND t_pm_sheet_master.supcust_no LIKE @supcust_no", query);
            Assert.Contains("@supcust_no=N'S01%'", query);
            Assert.Contains("AND t_bd_item_info.item_no LIKE @item_no", query);
            Assert.Contains("@item_no=N'1001%'", query);
            Assert.Contains("@endDate='2024-01-31 23:59:59.000'", query);
        }

        /// <summary>
        /// The return-application summary (a group report) left with empty date fields runs over the open range
        /// 1900-01-01 to 9000-01-01 rather than failing on a date SQL Server can't hold.
        /// </summary>
        [Fact]
        public void ReturnApplicationSummary_EmptyDates_RunOverTheOpenRange()
        {
            JObject data = Request("RptPurRTQuerySummary", new { beginDate = "", endDate = "" });
            var controller = new RptPurRTQuerySummaryController();
            QueryOneResponseDTO<bool> made = null;
            GridResponseDTO<RptPurRTQuerySummaryDTO> grid = null;

            string log = _sql.LogOf(() => { made = controller.CreateReportSum(data); grid = controller.Query(data); });

            Assert.True(made.success, made.message);
            Assert.True(grid.success, grid.message);
            string mapping = log.Split('\n').First(l => l.Contains("m.work_date BETWEEN @begin_date AND @end_date"));
            Assert.Contains("@begin_date='1900-01-01 00:00:00.000'", mapping);
            Assert.Contains("@end_date='9000-01-01 23:59:59.000'", mapping);
        }

        /// <summary>
        /// Filter fields that the page sends cleared (JSON null) are left out: the top-class report's Query and the
        /// return-application detail's summary both run instead of failing on the null.
        /// </summary>
        [Fact]
        public void Reports_ClearedFilters_AreLeftOut()
        {
            JObject topClass = Request("RptPurchaseItemQueryTopClass", new { beginDate = "2024-01-01", item_no = (string)null, branch_no = (string)null });
            JObject detail = Request("RptPurRTQueryDetail", new { beginDate = "2024-01-01", item_no = (string)null, sheet_no = (string)null });
            GridResponseDTO<RptPurchaseItemQueryClassDTO> grid = null;
            QueryOneResponseDTO<bool> made = null;

            string log = _sql.LogOf(() => { grid = new RptPurchaseItemQueryTopClassController().Query(topClass); made = new RptPurRTQueryDetailController().CreateReportSum(detail); });

            Assert.True(grid.success, grid.message);
            Assert.True(made.success, made.message);
            Assert.DoesNotContain("@item_no", log);
        }

        /// <summary>
        /// A store whose supplier-visible setting is off sees the per-sheet report's supplier names masked.
        /// </summary>
        [Fact]
        public void SheetReport_StoreWithoutSupplierVisibility_GetsMaskedSupplierNames()
        {
            TestSession.LogIn("1001", "0001");
            GridResponseDTO<RptPurchaseItemQuerySheetDTO> res = null;

            string log = _sql.LogOf(() => res = new RptPurchaseItemQuerySheetController().Query(Request("RptPurchaseItemQuerySheet", new { beginDate = "2024-01-01" })));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').First(l => l.Contains("FROM t_bd_supcust_info WHERE c.supcust_no=supcust_no"));
            Assert.Contains("sup_name=( SELECT top 1 '****' FROM t_bd_supcust_info", query);
        }

        /// <summary>
        /// The arrival-rate-by-barcode report prices the arrived quantity (qty2) as the arrived amount and the ordered
        /// quantity (qty) as the ordered amount, as its quantity columns are taken.
        /// </summary>
        [Fact]
        public void ArrivalRateBarcode_PricesArrivedAndOrderedQuantities()
        {
            GridResponseDTO<RptArrivalRateBarcodeDTO> res = null;

            string log = _sql.LogOf(() => res = new RptArrivalRateBarcodeController().Query(Request("RptArrivalRateBarcode", new { beginDate = "2024-01-01" })));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Single(l => l.Contains("t_im_sheet_barcode_qty bq") && l.Contains("ROW_NUMBER"));
            Assert.Contains("sum(isnull(bq.qty2,0.00)) as real_qty", query);
            Assert.Contains("sum(isnull(bq.qty2,0.00)*sd.valid_price) as real_amt", query);
            Assert.Contains("sum(isnull(bq.qty,0.00)) as order_qty", query);
            Assert.Contains("sum(isnull(bq.qty,0.00)*sd.valid_price) as order_amt", query);
        }
    }
}
