using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Rpt
{
    /// <summary>
    /// Sales reports (Rpt) through their application services, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class RptReportTests
    {
        private readonly SqlStandIn _sql;

        public RptReportTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        private static Dictionary<string, JToken> Conditions(object values)
        {
            return JObject.FromObject(values).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        /// <summary>
        /// The slow-selling reports send one query built from the request's conditions: the store report pairs the
        /// non-warehouse branches with the filtered items, the warehouse report the warehouses (trade_type 5).
        /// </summary>
        [Fact]
        public void BadSaleReports_StoresAndWarehouses_SendConditionsAsParameters()
        {
            var conditions = new { beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001", item_no = "10", an_qty = "2" };
            List<RptBadsaleItemDTO> stores = null, warehouses = null;

            string storeLog = _sql.LogOf(() => stores = new RptBadsaleItemAppService()
                .Query(1, 20, null, true, Conditions(conditions), "1001", "0000", "0", false, "", null));
            string whLog = _sql.LogOf(() => warehouses = new RptBadSaleItemWhAppService()
                .Query(1, 20, null, true, Conditions(conditions), "1001", "0000", "0", false, "", null));

            Assert.Empty(stores);
            Assert.Empty(warehouses);
            string store = storeLog.Split('\n').Single(l => l.Contains("CROSS JOIN") && l.Contains("<= @an_qty"));
            Assert.Contains("WHERE trade_type <> '5'", store);
            Assert.Contains("AND branch_no LIKE @branch_no", store);
            Assert.Contains("a.item_no LIKE @item_no", store);
            Assert.Contains("@branch_no=N'0001%'", store);
            Assert.Contains("@branch_no1=N'0001'", store);
            Assert.Contains("@item_no=N'10%'", store);
            Assert.Contains("@an_qty=2", store);
            Assert.Contains("WHERE trade_type = '5'", whLog.Split('\n').Single(l => l.Contains("CROSS JOIN") && l.Contains("<= @an_qty")));
        }

        /// <summary>
        /// The item daily-variation report pages through its stored procedure (@summary 0, the requested row range)
        /// and takes the total and the totals row from the procedure's summary call (@summary 1).
        /// </summary>
        [Fact]
        public void ItemDailyVariation_QueryNew_PagesAndSumsThroughTheProcedure()
        {
            var conditions = Conditions(new { queryType = 2, season = "01", beginDate = "2024-01-01", endDate = "2024-01-31", brandGrant = "", clsGrant = "", item_no = "10" });
            EVMETOR.ESHOP5.Common.ResultResponse<RptItemDailyVariationAnalysisDTO> result = null;

            string log = _sql.LogOf(() => result = new RptItemDailyVariationAnalysisAppService()
                .QueryNew(21, 40, "item_no", false, conditions, "1001", "0000", "0", false, "", null));

            Assert.True(result.IsSuccess, result.Message);
            Assert.Empty(result.Rows);
            Assert.Equal(0, result.Total);
            string[] calls = log.Split('\n').Where(l => l.Contains("exec sp_item_daily_variation_rpt")).ToArray();
            Assert.Equal(2, calls.Length);
            Assert.Contains("@summary=0", calls[0]);
            Assert.Contains("@begin_index=21", calls[0]);
            Assert.Contains("@end_index=40", calls[0]);
            Assert.Contains("@orderBy=N'item_no DESC'", calls[0]);
            Assert.Contains("@queryType=2", calls[0]);
            Assert.Contains("@item_no=N'10%'", calls[0]);
            Assert.Contains("@summary=1", calls[1]);
        }

        /// <summary>
        /// A daily-variation request without its query type is answered as a failure with the error, not thrown.
        /// </summary>
        [Fact]
        public void ItemDailyVariation_QueryNew_WithoutQueryType_AnswersSystemError()
        {
            var result = new RptItemDailyVariationAnalysisAppService()
                .QueryNew(1, 20, null, true, Conditions(new { beginDate = "2024-01-01" }), "1001", "0000", "0", false, "", null);

            Assert.False(result.IsSuccess);
            Assert.StartsWith("系统错误：", result.Message);
        }

        /// <summary>
        /// The daily stock/sales analysis by item sends its period and item filters as parameters.
        /// </summary>
        [Fact]
        public void DaysumAnalysisByItem_SendsConditionsAsParameters()
        {
            List<RptDaysumAnalysisDTO> rows = null;
            string log = _sql.LogOf(() => rows = new RptDaysumAnalysisGroupByItemAppService()
                .Query(1, 20, null, true, Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", item_no = "10" }), "1001", "0000", "0", false, "", null));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("from t_da_jxc_daysum where oper_date>=@beginDate"));
            Assert.Contains("AND t_bd_item_info.item_no like @item_no", query);
            Assert.Contains("@beginDate='2024-01-01 00:00:00.000'", query);
        }
    }
}
