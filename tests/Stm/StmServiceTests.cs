using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Stm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Stm
{
    /// <summary>
    /// Stock (Stm) jobs through their application services, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class StmServiceTests
    {
        private readonly SqlStandIn _sql;

        public StmServiceTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        private static Dictionary<string, JToken> Conditions(object values)
        {
            return JObject.FromObject(values).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        /// <summary>
        /// The stock in/out report sends the SQL built from the request's conditions, read uncommitted, and returns the grid.
        /// </summary>
        [Fact]
        public void StockInOutReport_SendsConditionsAsParameters()
        {
            var service = new RptStockInOutAppService();
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001", item_no = "A01", item_choice = "2" });

            List<RptStockInOutDTO> rows = null;
            string log = _sql.LogOf(() => rows = service.Query(1, 20, "item_no", true, conditions, "1001", "0000", "0", false, "", null));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("WITH det AS("));
            Assert.Contains("AND b.branch_no LIKE @branch_no", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.Contains("(b.item_no LIKE @item_no or b.sheet_item LIKE @item_no )", query);
            Assert.Contains("@item_no=N'A01%'", query);
            Assert.Contains("AND b.db_no='+'", query);
            Assert.Contains("rn >= 1", query);
        }

        /// <summary>
        /// Saving a new other-in/out (IO) sheet numbers it and writes master and details in one transaction.
        /// </summary>
        [Fact]
        public void IOSheetSave_NewSheet_WritesMasterAndDetailsInOneTransaction()
        {
            var master = new IOMasterDTO { branch_no = "0001", memo = "报溢" };
            var details = new List<IODetailDTO> { new IODetailDTO { item_no = "A01", real_qty = 3, price = 10 } };
            string err = "";
            IOMasterDTO saved = null;

            string log = _sql.LogOf(() => saved = new IOAppService().SaveSheet(master, details, null, null, null, "1001", "管理员", "0001", "一店", ref err));

            Assert.True(saved != null, err);
            Assert.StartsWith("IO0001", saved.sheet_no);
            string[] lines = log.Split('\n');
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int detail = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_im_sheet_detail]"));
            int sheet = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_im_sheet_master]"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < detail && begin < sheet && detail < commit && sheet < commit, log);
            Assert.Contains("N'A01'", lines[detail]);
            Assert.Contains("N'" + saved.sheet_no + "'", lines[sheet]);
            Assert.Contains("N'IO'", lines[sheet]);
        }

        /// <summary>
        /// Approving an IO sheet the database doesn't hold answers with the code's own message and writes nothing.
        /// </summary>
        [Fact]
        public void IOSheetApprove_UnknownSheet_AnswersNotExist()
        {
            string err = "";
            IOMasterDTO approved = null;

            string log = _sql.LogOf(() => approved = new IOAppService().ApproveSheet(new IOMasterDTO { sheet_no = "IO000124010001" },
                new List<IODetailDTO>(), "1001", "管理员", "0001", "一店", ref err));

            Assert.Null(approved);
            Assert.Equal("单据IO000124010001不存在", err);
            Assert.DoesNotContain("UPDATE", log);
        }

        /// <summary>
        /// The barcode stock of an item (stock-count sheet) is read for the item and branch given.
        /// </summary>
        [Fact]
        public void CountSheetItemBarcodeInfo_ReadsBarcodesWithBranchStock()
        {
            List<BarcodeStockInfoDTO> rows = null;

            string log = _sql.LogOf(() => rows = new CRAppService().QueryItemBarcodeInfo("A01", "0001"));

            Assert.Empty(rows);
            Assert.Contains("t_im_barcode_stock", log);
            Assert.Contains("N'A01'", log);
            Assert.Contains("N'0001'", log);
        }

        /// <summary>
        /// The stock-by-item report (controller) sends the request's conditions as parameters; with no auto-transfer
        /// item in the database (combine_sta 4) the stock of component items is not converted to a main item.
        /// </summary>
        [Fact]
        public void StockByItemReport_Query_SendsConditionsWithoutAutoTransferWhenNoneExists()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptStockQueryItem", item_no = "A01", item_name = "衬衫" });
            GridResponseDTO<RptStockQueryItemDTO> res = null;

            string log = _sql.LogOf(() => res = new RptStockQueryItemController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string[] lines = log.Split('\n');
            Assert.Contains(lines, l => l.Contains("[t_bd_item_info]") && l.Contains("N'4'"));
            string page = lines.Single(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("t_im_branch_stock"));
            Assert.Contains("@item_no=N'A01%'", page);
            Assert.Contains("@item_name=N'%衬衫%'", page);
            Assert.DoesNotContain("自动转货", page);
        }

        /// <summary>
        /// The grouped stock report (controller) keeps only the stock below the given quantity, as a parameter.
        /// </summary>
        [Fact]
        public void StockGroupReport_Query_FiltersStockBelowTheGivenQuantity()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptStockQueryWS", branch_no = "0001", stock_less = "5" });
            var controller = new RptStockQueryWSController();
            GridResponseDTO<RptStockQueryWSDTO> grid = null;

            string log = _sql.LogOf(() => { controller.CreateReportSum(data); grid = controller.Query(data); });

            Assert.True(grid.success, grid.message);
            Assert.Empty(grid.rows);
            string query = log.Split('\n').First(l => l.Contains("AND s.stock_qty < @stock_less"));
            Assert.Contains("@stock_less=5", query);
            Assert.Contains("@branch_no=N'0001%'", query);
        }

        /// <summary>
        /// The horizontal stock grid (controller) hands the SQL built from the conditions to its stored procedure.
        /// </summary>
        [Fact]
        public void StockHorizontalGrid_Query_CallsItsProcedureWithTheConditions()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptStockQueryHorizontal", item_barcode = "6901", color_id = "01" });
            object res = null;

            string log = _sql.LogOf(() => res = new RptStockQueryHorizontalController().Query(data));

            Assert.Equal(0, (int)JObject.FromObject(res)["total"]);
            string call = log.Substring(log.IndexOf("EXEC pr_stock_horizontal"));
            Assert.Contains("barcode.item_barcode like ''6901%''", call);
            Assert.Contains("barcode.color_id like ''01%''", call);
        }

        /// <summary>
        /// The item picker of the count-record sheet (YP) by class sends the class as a parameter.
        /// </summary>
        [Fact]
        public void CountRecordItemPicker_ByClass_SendsTheClassAsParameter()
        {
            int total = 0;
            List<YPItemDTO> rows = null;
            var query = new Dictionary<string, object> { { "itemNo", "" } };

            string log = _sql.LogOf(() => rows = new YPAppService().LoadSelectItems("cls", "01", "0001", query, "1001", "0000", 1, 20, out total, "Detail"));

            Assert.Empty(rows);
            string sql = log.Substring(log.IndexOf("from t_bd_item_info ii"));
            Assert.Contains("and ii.item_clsno like @id + '%'", sql);
            Assert.Contains("@id=N'01'", sql);
        }
    }
}
