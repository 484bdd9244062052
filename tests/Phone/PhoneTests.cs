using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Phone;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Phone
{
    /// <summary>
    /// The mobile app's jobs through their application services, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class PhoneTests
    {
        private readonly SqlStandIn _sql;

        public PhoneTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        private static Dictionary<string, JToken> Conditions(object values)
        {
            return JObject.FromObject(values).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        private string SaleByItemQuery(string operId, string branchNo, bool isAreaLogin)
        {
            var conditions = Conditions(new { flag = "全部", beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001", item_clsno = "01" });
            List<RptSaleQueryByItemDTO> rows = null;
            string log = _sql.LogOf(() => rows = new RptSaleQueryByItemAppservice().Query(conditions, operId, branchNo, "0", isAreaLogin, ""));
            Assert.Empty(rows);
            return log.Split('\n').Single(l => l.Contains("FROM t_da_jxc_daysum A"));
        }

        /// <summary>
        /// A phone report sends the SQL built from the request's conditions, the values as parameters.
        /// </summary>
        [Fact]
        public void SaleByItemReport_SendsConditionsAsParameters()
        {
            string query = SaleByItemQuery("1001", "0000", false);

            Assert.Contains("AND a.branch_no LIKE @branch_no", query);
            Assert.Contains("AND b.item_clsno LIKE @item_clsno", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.Contains("@item_clsno=N'01%'", query);
            Assert.Contains("@flag=N'全部'", query);
            Assert.DoesNotContain("left(a.branch_no,4)", query);
        }

        /// <summary>
        /// A store login sees its own store only; a head-office area login that is granted no store sees nothing.
        /// </summary>
        [Fact]
        public void SaleByItemReport_LimitsToTheGrantedStores()
        {
            Assert.Contains("AND left(a.branch_no,4)='0001'", SaleByItemQuery("1002", "0001", false));
            Assert.Contains("AND 1=2", SaleByItemQuery("1002", "0000", true));
        }

        /// <summary>
        /// The brand sales chart sums the day totals by brand for the date range and the chosen store.
        /// </summary>
        [Fact]
        public void BrandChart_SumsByBrandForTheConditions()
        {
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001" });
            List<MRptChartBrandStartSellDTO> rows = null;

            string log = _sql.LogOf(() => rows = new MRptChartBrandStartSellAppService().Query(conditions, "1001", "0000", "0", false, ""));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("FROM t_da_jxc_daysum A"));
            Assert.Contains("GROUP BY B.item_brand, E.item_brandname", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.Contains("@beginDate='2024-01-01 00:00:00.000'", query);
        }

        /// <summary>
        /// The top-selling goods report needs a date range; with one it sends the brand and class filters as parameters.
        /// </summary>
        [Fact]
        public void TopSellingGoods_NeedsDatesAndSendsFilters()
        {
            var service = new MRptGoodSalesOrderAppservice();
            var error = Assert.Throws<System.Exception>(() => service.Query(Conditions(new { branch_no = "0001" }), "1001", "0000", "0", false, ""));
            Assert.Equal("请选择时间条件进行查询！", error.Message);

            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", item_brand = "NK", item_cls = "01" });
            List<MRptGoodSalesOrderDTO> rows = null;
            string log = _sql.LogOf(() => rows = service.Query(conditions, "1001", "0000", "0", false, ""));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("FROM t_da_jxc_daysum A"));
            Assert.Contains("AND B.item_brand like @item_brand AND B.item_clsno like @item_cls", query);
            Assert.Contains("@item_brand=N'NK%'", query);
            Assert.DoesNotContain("A.branch_no like", query);
        }

        /// <summary>
        /// Reading an item for the phone's edit form asks for that item; an item the database doesn't hold is null.
        /// </summary>
        [Fact]
        public void GoodInfo_UnknownItem_IsNull()
        {
            GoodApplicateDTO dto = new GoodApplicateDTO();

            string log = _sql.LogOf(() => dto = new PhoneBasicAppService().FirstOrDefaultGoodInfo("A001"));

            Assert.Null(dto);
            Assert.Contains("t_bd_item_info", log);
            Assert.Contains("N'A001'", log);
        }

        /// <summary>
        /// Saving an edited item with a supplier the database doesn't hold is refused before anything is written.
        /// </summary>
        [Fact]
        public void ModifyGoodInfo_UnknownSupplier_IsRefusedWithoutUpdate()
        {
            var dto = new GoodApplicateDTO
            {
                item_no = "A001", item_name = "衬衫", sub_no = "S1", item_clsno = "01", item_brand = "B1",
                supplies_no = "G01", combine_sta = "0", purchase_tax = 0.13m, sale_tax = 0.13m
            };
            string err = null;
            bool ok = true;

            string log = _sql.LogOf(() => ok = new PhoneBasicAppService().ModifyGoodInfo(dto, ref err));

            Assert.False(ok);
            Assert.Equal("供应商不存在", err);
            Assert.DoesNotContain("UPDATE", log);
        }

        /// <summary>
        /// The required fields are checked in order before the database is asked.
        /// </summary>
        [Fact]
        public void ModifyGoodInfo_MissingFieldsAndBadTax_AreRefused()
        {
            string err = null;
            var service = new PhoneBasicAppService();

            Assert.False(service.ModifyGoodInfo(new GoodApplicateDTO { item_no = "A001" }, ref err));
            Assert.Equal("品名必填！", err);

            var dto = new GoodApplicateDTO
            {
                item_no = "A001", item_name = "衬衫", sub_no = "S1", item_clsno = "01", item_brand = "B1",
                supplies_no = "G01", combine_sta = "0", purchase_tax = 1.5m
            };
            Assert.False(service.ModifyGoodInfo(dto, ref err));
            Assert.Equal("进项税须大于0且小于1！", err);
        }
    }
}
