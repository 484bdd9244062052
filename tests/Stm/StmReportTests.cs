using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Stm
{
    /// <summary>
    /// Stock (Stm) reports through their application services, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class StmReportTests
    {
        private readonly SqlStandIn _sql;

        public StmReportTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        private static Dictionary<string, JToken> Conditions(object values)
        {
            return JObject.FromObject(values).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        /// <summary>An operator other than 1001 with the super-grant flag and both stock rights.</summary>
        private class SuperGrantOperator : OperGrantService, IOperGrantService
        {
            public new bool SuperGrant_flag(string operId) { return true; }
            public new bool HasStockRight(string operId) { return true; }
            public new bool HasOtherStockRight(string operId) { return true; }
        }

        private class SuperGrantBranchStock : RptBranchStockQueryAppService
        {
            public SuperGrantBranchStock() { _grantSrv = new SuperGrantOperator(); }
        }

        /// <summary>
        /// A super-grant operator with both stock rights sees the branch stock of every branch, as operator 1001 does.
        /// </summary>
        [Fact]
        public void BranchStockReport_SuperGrantOperator_IsNotLimitedToNoBranch()
        {
            string log = _sql.LogOf(() => new SuperGrantBranchStock().Query(1, 20, null, true, Conditions(new { item_no = "A01" }), "2001", "0001", "0", false, "", null));

            string query = log.Split('\n').Single(l => l.Contains("WITH det AS("));
            Assert.DoesNotContain("1 = 2", query);
            Assert.Contains("a.item_no LIKE @item_no", query);
            Assert.DoesNotContain("LEFT(a.branch_no, 4) IN", query);
        }

        /// <summary>
        /// The stock in/out summary reports keep only the flow rows of the barcode the user gave.
        /// </summary>
        [Theory]
        [InlineData(typeof(RptStockInOutSummaryAppService))]
        [InlineData(typeof(RptStockInOutSummaryBrandAppService))]
        [InlineData(typeof(RptStockInOutSummaryBigClassAppService))]
        [InlineData(typeof(RptStockInOutSummaryBarcodeAppService))]
        public void StockInOutSummaryReport_BarcodeCondition_FiltersFlowRows(Type report)
        {
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", item_barcode = "6901" });

            string log = _sql.LogOf(() => report.GetMethod("Query").Invoke(Activator.CreateInstance(report), new object[] { 1, 20, null, true, conditions, "1001", "0000", "0", false, "", null }));

            string query = log.Split('\n').Single(l => l.Contains("WITH det AS("));
            Assert.Contains("b.item_barcode LIKE @item_barcode", query);
            Assert.Contains("@item_barcode=N'6901%'", query);
        }

        /// <summary>
        /// The big-class stock report filters by the counter the user set, in its cost totals as in its rows.
        /// </summary>
        [Fact]
        public void StockBigClassReport_CounterCondition_FiltersCostTotalsByItsParameter()
        {
            var conditions = Conditions(new { rm_counter = "C01" });

            string log = _sql.LogOf(() => new RptStockQueryBigClassAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null));

            string totals = log.Split('\n').Single(l => l.Contains("AS cost_amt"));
            Assert.Contains("c.counter_id LIKE @rm_counter", totals);
            Assert.Contains("@rm_counter=N'C01%'", totals);
        }
    }
}
