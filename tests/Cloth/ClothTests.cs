using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Cloth.AfterSales;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Cloth.AfterSales;
using EVMETOR.ESHOP5.WebApi.Cloth.Feature;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Cloth
{
    /// <summary>
    /// Clothing jobs (business features, after-sales) through their controllers, called in process as the route hands
    /// a request on behind the licence check (an operator logged in), against the SQL Server stand-in (an empty
    /// database).
    /// </summary>
    [Collection("sql")]
    public class ClothTests
    {
        private readonly SqlStandIn _sql;

        public ClothTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        /// <summary>
        /// The business-feature page's choice is written back as settings in one transaction: the chosen new-product
        /// rule gets the page's value, the other two "0", and the out-of-stock pair 0/1.
        /// </summary>
        [Fact]
        public void FeatureSet_WritesTheChosenRulesInOneTransaction()
        {
            var data = JObject.FromObject(new { newItemType = "1", newItemTypeValue = "1/30", oosTypeValue = "4" });

            string log = _sql.LogOf(() => Assert.True(new SysSystemController().SaveFeatureSet(data).success));

            string[] lines = log.Split('\n');
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            var inserts = lines.Select((l, i) => new { l, i }).Where(x => x.l.Contains("INSERT [dbo].[t_sys_system]")).ToList();
            Assert.Equal(5, inserts.Count);
            Assert.True(begin >= 0 && begin < inserts.First().i && inserts.Last().i < commit, log);
            Assert.Contains(inserts, x => x.l.Contains("N'NewProductFeatureSecond'") && x.l.Contains("N'1/30'"));
            Assert.Contains(inserts, x => x.l.Contains("N'NewProductFeatureFirst'") && x.l.Contains("N'0'"));
            Assert.Contains(inserts, x => x.l.Contains("N'OutOfStockPerSetFeature'") && x.l.Contains("N'1'"));
        }

        /// <summary>
        /// An after-sales entry fetches the items of the sale by its flow number.
        /// </summary>
        [Fact]
        public void AfterSalesSaleFlow_IsReadByFlowNumber()
        {
            List<object> rows = null;

            string log = _sql.LogOf(() => rows = new AfterSalesInfoListController().QuerySaleflowByNo(JObject.FromObject(new { flow_no = "0001202401010001" })));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("FROM t_rm_saleflow a"));
            Assert.Contains("WHERE a.flow_no = @flow_no", query);
            Assert.Contains("@flow_no=N'0001202401010001'", query);
        }

        /// <summary>
        /// The after-sales report sends the SQL built from the request's conditions and returns the grid.
        /// </summary>
        [Fact]
        public void AfterSalesReport_SendsConditionsAsParameters()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "AfterSalesInfoQuery", beginDate = "2024-01-01", endDate = "2024-01-31", flow_no = "0001", code_id = "02" });
            GridResponseDTO<AfterSalesInfoQueryDTO> res = null;

            string log = _sql.LogOf(() => res = new AfterSalesInfoQueryController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER()") && l.Contains("FROM dbo.t_rm_as_flow e"));
            Assert.Contains("AND a.flow_no like @flow_no", query);
            Assert.Contains("@flow_no=N'%0001%'", query);
            Assert.Contains("AND e.code_id = @code_id", query);
            Assert.Contains("@beginDate=N'2024-01-01 00:00:00'", query);
        }

        /// <summary>
        /// An after-sales entry (info controller) is numbered and written in one transaction; the list reads its table.
        /// </summary>
        [Fact]
        public void AfterSalesEntry_InsertWritesInOneTransactionAndListReadsTheTable()
        {
            var controller = new AfterSalesInfoListController();
            InsertResponseDTO<AfterSalesInfoListDetailDTO> res = null;
            GridResponseDTO<AfterSalesInfoListDTO> list = null;

            string log = _sql.LogOf(() => res = controller.Insert(JObject.FromObject(new { entity = new { code_id = "01", item_no = "A01", item_barcode = "A0101", as_info = "开线" } })));
            string read = _sql.LogOf(() => list = controller.LoadData(JObject.FromObject(new { rows = 20, page = 1, item_no = "A01" })));

            Assert.True(res.success, res.message);
            string[] lines = log.Split('\n');
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int insert = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_rm_as_info]"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < insert && insert < commit, log);
            Assert.Contains("N'SH", lines[insert]);
            Assert.Contains("N'A0101'", lines[insert]);
            Assert.True(list.success, list.message);
            Assert.Contains("FROM [dbo].[t_rm_as_info]", read);
        }
    }
}
