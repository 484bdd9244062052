using System.Linq;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Wsm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Wsm
{
    /// <summary>
    /// Wholesale reports through their controllers, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class WholesaleReportTests
    {
        private readonly SqlStandIn _sql;

        public WholesaleReportTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        /// <summary>The wholesale detail report's Query through its controller; the page's SQL.</summary>
        private string Query(object conditions, string operId, string branchNo)
        {
            TestSession.LogIn(operId, branchNo);
            JObject data = JObject.FromObject(conditions);
            data["rows"] = 20;
            data["page"] = 1;
            data["gridFlag"] = "RptWholesaleItemClsQueryDetail";
            GridResponseDTO<RptWholesaleItemClsQueryDetailDTO> res = null;
            string log = _sql.LogOf(() => res = new RptWholesaleItemClsQueryDetailController().Query(data));
            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            return log.Split('\n').Single(l => l.Contains("a.trans_no in ('RI','SO')") && l.Contains("ROW_NUMBER"));
        }

        /// <summary>
        /// The wholesale detail report reads approved wholesale orders and returns, narrowed by the request's
        /// customer, branch and sheet type, each sent as a parameter (customer and branch as prefixes).
        /// </summary>
        [Fact]
        public void DetailReport_SendsConditionsAsParameters()
        {
            string query = Query(new { beginDate = "2024-03-01", endDate = "2024-03-31", supcust_no = "C01", branch_no = "0001", ddlSheetType = "RI" }, "1001", "0000");

            Assert.Contains("a.approve_flag='1'", query);
            Assert.Contains("AND a.supcust_no like @supcust_no", query);
            Assert.Contains("@supcust_no=N'C01%'", query);
            Assert.Contains("AND a.branch_no like @branch_no", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.Contains("AND a.trans_no like @ddlSheetType", query);
            Assert.Contains("@endDate='2024-03-31 23:59:59.000'", query);
        }

        /// <summary>
        /// A store operator (not the administrator, not an area login) sees only his own store's sheets.
        /// </summary>
        [Fact]
        public void DetailReport_StoreOperator_SeesOnlyHisStore()
        {
            string query = Query(new { beginDate = "2024-03-01" }, "1002", "0001");

            Assert.Contains(" AND left(a.branch_no,4)='0001'", query);
        }

        /// <summary>
        /// The wholesale profit-by-item report sends approved SO/RI sheets costed from the day totals, narrowed by the
        /// request's main supplier (a prefix) and sale way, each a parameter.
        /// </summary>
        [Fact]
        public void ProfitByItemReport_SendsConditionsAsParameters()
        {
            JObject data = JObject.FromObject(new { beginDate = "2024-03-01", endDate = "2024-03-31", main_supcust = "S01", sale_way = "A", rows = 20, page = 1, gridFlag = "RptWholesaleProfitItemSummary" });
            GridResponseDTO<RptWholesaleProfitItemSummaryDTO> res = null;

            string log = _sql.LogOf(() => res = new RptWholesaleProfitItemSummaryController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Single(l => l.Contains("t_da_jxc_daysum") && l.Contains("ROW_NUMBER"));
            Assert.Contains("t_wm_sheet_master.trans_no in ('SO','RI')", query);
            Assert.Contains("AND t_bd_item_info.main_supcust like @main_supcust", query);
            Assert.Contains("@main_supcust=N'S01%'", query);
            Assert.Contains("t_bd_item_info.item_sup_flag = @sale_way", query);
            Assert.Contains("@sale_way=N'A'", query);
        }

        /// <summary>
        /// Blank filters sent as JSON null (as forms send unset fields) are skipped: the customer-sales report by brand
        /// still runs, with neither the condition nor its parameter.
        /// </summary>
        [Fact]
        public void CustomerBrandReport_NullFilters_AreSkipped()
        {
            TestSession.LogIn();
            JObject data = JObject.FromObject(new { beginDate = "2024-03-01", rows = 20, page = 1, gridFlag = "RptCustSaleQueryCusBrand" });
            data["supcust_no"] = JValue.CreateNull();
            data["item_brand"] = JValue.CreateNull();
            GridResponseDTO<RptCustSaleQueryCusBrandDTO> res = null;

            string log = _sql.LogOf(() => res = new RptCustSaleQueryCusBrandController().Query(data));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER"));
            Assert.Contains("@beginDate", query);
            Assert.DoesNotContain("@supcust_no", query);
            Assert.DoesNotContain("@item_brand", query);
        }

        /// <summary>
        /// The customer-sales report by brand gives the margin of its rows and totals over the sales net of returns,
        /// as the gross profit it divides is.
        /// </summary>
        [Fact]
        public void CustomerBrandReport_MarginIsOverNetSales()
        {
            JObject data = JObject.FromObject(new { beginDate = "2024-03-01", rows = 20, page = 1, gridFlag = "RptCustSaleQueryCusBrand" });
            GridResponseDTO<RptCustSaleQueryCusBrandDTO> res = null;

            string log = _sql.LogOf(() => res = new RptCustSaleQueryCusBrandController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Contains("convert(float,avg_amt)/convert(float,sml_amt)", log.Split('\n').Single(l => l.Contains("ROW_NUMBER")));
            Assert.Contains("convert(float,SUM(avg_amt))/convert(float,SUM(sml_amt))", log);
        }

        /// <summary>
        /// The wholesale sheet summary reads each sheet line once: the payment records (several for a sheet paid in
        /// parts) are looked at only for the pay-way filter, and then as a parameter.
        /// </summary>
        [Fact]
        public void SheetSummaryReport_ReadsPaymentsOnlyForPayWayFilter()
        {
            TestSession.LogIn();
            string Query(object conditions)
            {
                JObject data = JObject.FromObject(conditions);
                data["rows"] = 20;
                data["page"] = 1;
                data["gridFlag"] = "RptWholesaleItemClsQuerySheetSummary";
                GridResponseDTO<RptWholesaleItemClsQuerySheetSummaryDTO> res = null;
                string log = _sql.LogOf(() => res = new RptWholesaleItemClsQuerySheetSummaryController().Query(data));
                Assert.True(res.success, res.message);
                return log.Split('\n').Single(l => l.Contains("ROW_NUMBER"));
            }

            string plain = Query(new { beginDate = "2024-03-01" });
            string byPayWay = Query(new { beginDate = "2024-03-01", pay_way = "RMB" });

            Assert.DoesNotContain("JOIN t_fm_recpay_flow", plain);
            Assert.DoesNotContain("JOIN t_fm_recpay_flow", byPayWay);
            Assert.Contains("r.pay_way like @pay_way", byPayWay);
            Assert.Contains("@pay_way=N'RMB%'", byPayWay);
        }
    }
}
