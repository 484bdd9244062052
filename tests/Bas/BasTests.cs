using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Bas.ClothProperty;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Bas;
using EVMETOR.ESHOP5.WebApi.Bas.ClothProperty;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Bas
{
    /// <summary>
    /// Base-data jobs (item query, self-purchase, clothing properties) through their controllers, called in process as
    /// the route hands a request on behind the licence check (an operator logged in), against the SQL Server stand-in
    /// (an empty database).
    /// </summary>
    [Collection("sql")]
    public class BasTests
    {
        private readonly SqlStandIn _sql;

        public BasTests(SqlStandIn sql)
        {
            _sql = sql;
            var gvar = TestSession.LogIn();
            gvar.BranchHeader = "0000";
            gvar.TradeType = "0";
        }

        /// <summary>
        /// The item query sends the SQL built from the request's conditions, with the prices of the chosen store,
        /// and answers the grid; without rows it answers the code's own message.
        /// </summary>
        [Fact]
        public void ItemQuery_SendsConditionsAndReturnsTheGrid()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptItemQuery", item_no = "A1", item_clsno = "01", branch_no = "0002" });
            GridResponseDTO<RptItemQueryDTO> res = null;

            string log = _sql.LogOf(() => res = new RptItemQueryController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("FROM t_bd_item_barcode x inner join t_bd_item_info a"));
            Assert.Contains("b.branch_no like '0002%'", query);
            Assert.Contains("AND a.item_no like @item_no", query);
            Assert.Contains("@item_no=N'%A1%'", query);
            Assert.Contains("@item_clsno=N'01%'", query);
            var noRows = new RptItemQueryController().Query(JObject.FromObject(new { page = 1, gridFlag = "RptItemQuery" }));
            Assert.Equal(string.Format(Message.ArgNull, "rows"), noRows.message);
        }

        /// <summary>
        /// The branch stock report takes a filter cleared to JSON null as no filter, in its SQL and its parameters alike.
        /// </summary>
        [Fact]
        public void ItemStockQuery_NullFilterIsSkipped()
        {
            var data = JObject.Parse("{ rows: 20, page: 1, gridFlag: 'RptAItemStockQuery', item_no: null, item_name: 'A' }");
            GridResponseDTO<RptAItemStockQueryDTO> res = null;

            string log = _sql.LogOf(() => res = new RptAItemStockQueryController().Query(data));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER"));
            Assert.Contains("@item_name=N'A%'", query);
            Assert.DoesNotContain("@item_no", query);
        }

        /// <summary>
        /// The price-change query (controller) reads the approved PX sheets with the request's branch (as a prefix of the
        /// sheet's branch or within its branch list) and dates as parameters, and returns the grid.
        /// </summary>
        [Fact]
        public void PriceChangeQuery_SendsConditionsAsParameters()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptPriceChangeQuery", beginDate = "2024-01-01", branch_no = "0002", sheet_no = "PX-01" });
            GridResponseDTO<RptPriceChangeQueryDTO> res = null;

            string log = _sql.LogOf(() => res = new RptPriceChangeQueryController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.Contains("t_pc_price_flow_master.trans_no='PX'", log);
            Assert.Contains("charindex(@branch_no1,branch_list) > 0", log);
            Assert.Contains("@branch_no1=N'0002'", log);
            Assert.Contains("@sheet_no=N'PX01%'", log);
        }

        /// <summary>
        /// The branch item list (controller) reads each store's price row with its item, the store's sale state and the
        /// promotion flag from the store row before the item, with the request's conditions as parameters, and returns the
        /// grid.
        /// </summary>
        [Fact]
        public void BranchItemQuery_ReadsStorePricesWithConditionsAsParameters()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptBranchItemQuery", branch_no = "0002", item_no = "A1", supcust_no = "S9" });
            GridResponseDTO<RptBranchItemQueryDTO> res = null;

            string log = _sql.LogOf(() => res = new RptBranchItemQueryController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string query = log.Split('\n').Single(l => l.Contains("t_pc_branch_price bp") && l.Contains("ROW_NUMBER() OVER"));
            Assert.Contains("INNER JOIN t_bd_item_info a ON a.item_no = bp.item_no", query);
            Assert.Contains("ISNULL(ISNULL(bp.promote_flag, a.promote_flag), '1') AS promote_flag", query);
            Assert.Contains("AND a.main_supcust LIKE @supcust_no AND bp.branch_no LIKE @branch_no AND a.item_no LIKE @item_no", query);
            Assert.Contains("@item_no=N'%A1%'", query);
            Assert.Contains("@branch_no=N'0002%'", query);
        }

        /// <summary>
        /// The self-purchase list reads the login store's items that are enabled for self-purchase.
        /// </summary>
        [Fact]
        public void SelfpurchaseList_ReadsTheStoresEnabledItems()
        {
            GridResponseDTO<SelfpurchaseInfoDTO> res = null;

            string log = _sql.LogOf(() => res = new SelfpurchaseInfoController().LoadData(JObject.FromObject(new { rows = 20, page = 1 })));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.Equal(0, res.total);
            string query = log.Split('\n').Single(l => l.Contains("from t_pc_branch_price as pc"));
            Assert.Contains("si.status = '1'", query);
            Assert.Contains("@branch_no=N'0000'", query);
        }

        /// <summary>
        /// Moving items to a supplier the database doesn't hold is refused and nothing is updated.
        /// </summary>
        [Fact]
        public void SelfpurchaseUpdate_UnknownSupplier_IsRefused()
        {
            var data = JObject.FromObject(new { supcust_no = "G9", branchNo = "0000", details = new[] { new { item_no = "A1" } } });
            BaseResponseDTO res = null;

            string log = _sql.LogOf(() => res = new SelfpurchaseInfoController().Update(data));

            Assert.False(res.success);
            Assert.Equal("供应商[G9]不存在!", res.message);
            Assert.DoesNotContain("t_pc_branch_price", log);
        }

        /// <summary>
        /// A new colour (info controller) is checked for a repeated code and name, then written in one transaction;
        /// the colour list is read from its table.
        /// </summary>
        [Fact]
        public void ColourInsert_ChecksThenWritesInOneTransaction()
        {
            var controller = new ClothColorController();
            InsertResponseDTO<ClothColorDetailDTO> res = null;
            GridResponseDTO<ClothColorDTO> list = null;

            string log = _sql.LogOf(() => res = controller.Insert(JObject.FromObject(new { entity = new { color_id = "R1", color_name = "大红" } })));
            string read = _sql.LogOf(() => list = controller.LoadData(JObject.FromObject(new { rows = 20, page = 1 })));

            Assert.True(res.success, res.message);
            string[] lines = log.Split('\n');
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int insert = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_bd_color_code]"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < insert && insert < commit, log);
            Assert.True(Array.FindIndex(lines, l => l.Contains("t_bd_color_code") && l.Contains("N'大红'")) < insert);
            Assert.Contains("N'R1'", lines[insert]);
            Assert.True(list.success, list.message);
            Assert.Contains("FROM [dbo].[t_bd_color_code]", read);
        }

        /// <summary>
        /// Saving a colour the database doesn't hold writes nothing and answers with the failure.
        /// </summary>
        [Fact]
        public void ColourModify_UnknownColour_IsRolledBack()
        {
            string err = null;
            var dto = new ClothColorDetailDTO { color_id = "R9", color_name = "深蓝" };

            string log = _sql.LogOf(() => Assert.Null(new ClothColorAppService().Modify(dto, "1001", "管理员", "0000", "总部", ref err)));

            Assert.False(string.IsNullOrEmpty(err));
            Assert.Contains("UPDATE [dbo].[t_bd_color_code]", log);
            Assert.DoesNotContain("COMMIT TRANSACTION", log);
        }

        /// <summary>
        /// Adding colours to a colour group writes the colours the group doesn't hold yet; an empty list is refused.
        /// </summary>
        [Fact]
        public void ColourGroupAddColor_WritesTheNewColours()
        {
            var data = JObject.FromObject(new { colors = new[] { new { color_group_id = "G1", color_id = "R1" }, new { color_group_id = "G1", color_id = "B2 " } } });
            InsertResponseDTO<ClothColorGroupDTO> res = null;

            string log = _sql.LogOf(() => res = new ClothColorGroupController().AddColor(data));

            Assert.True(res.success);
            string[] inserts = log.Split('\n').Where(l => l.Contains("INSERT [dbo].[t_bd_color_group_detail]")).ToArray();
            Assert.Equal(2, inserts.Length);
            Assert.Contains(inserts, l => l.Contains("N'B2'"));
            Assert.Throws<ArgumentException>(() => new ClothColorGroupAppService().AddColor(new List<ClothColorGroupDetailDTO>()));
        }

        /// <summary>
        /// Removing a size the group doesn't hold answers false with the reason instead of throwing.
        /// </summary>
        [Fact]
        public void SizeGroupDeleteSize_UnknownSize_AnswersFalse()
        {
            DeleteResponseDTO res = null;

            string log = _sql.LogOf(() => res = new ClothSizeGroupController().DeleteSize(JObject.FromObject(new { sizeId = "M", sizeGroupId = "G1" })));

            Assert.False(res.success);
            Assert.False(string.IsNullOrEmpty(res.message));
            Assert.Contains("DELETE [dbo].[t_bd_size_group_detail]", log);
        }

        /// <summary>
        /// A size group's sizes are read for that group only, a page at a time.
        /// </summary>
        [Fact]
        public void SizeGroupDetails_AreReadForTheGroup()
        {
            GridResponseDTO<ClothSizeGroupDetailDTO> res = null;

            string log = _sql.LogOf(() => res = new ClothSizeGroupController().LoadGroupDetailData(JObject.FromObject(new { sizeGroupId = "G1", rows = 10, page = 1 })));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.Equal(0, res.total);
            Assert.Contains("t_bd_size_group_detail", log);
            Assert.Contains("N'G1'", log);
        }

        /// <summary>
        /// A price-change (PX) sheet saved through its controller writes master and lines in one transaction;
        /// approving or deleting one the database doesn't hold fails on the missing row (the code has no check of its
        /// own) and changes nothing.
        /// </summary>
        [Fact]
        public void PriceSheet_SaveThenApproveAndDeleteUnknown()
        {
            var controller = new PXController();
            var data = JObject.FromObject(new { master = new { branch_area = "0000", branch_list = "0001|0002", price_list = "1", start_date = "2024-01-01" }, details = new[] { new { row_id = 1, item_no = "A01", old_price = 5m, new_price = 6m } } });
            SaveResponseDTO<PXMasterDTO> saved = null;
            ApproveResponseDTO<PXMasterDTO> approved = null;
            DeleteResponseDTO deleted = null;

            string log = _sql.LogOf(() => saved = controller.SaveSheet(data));
            string unknown = _sql.LogOf(() =>
            {
                approved = controller.ApproveSheet(JObject.FromObject(new { master = new { sheet_no = "PX000024010001" }, details = new object[0] }));
                deleted = controller.DeleteSheet(JObject.FromObject(new { sheetNoList = new[] { "PX000024010001" } }));
            });

            Assert.True(saved.success, saved.message);
            Assert.StartsWith("PX0000", saved.master.sheet_no);
            EVMETOR.Tests.Fim.FinanceTests.AssertOneTransaction(log, "t_pc_price_flow_", 2);
            Assert.False(approved.success);
            Assert.NotEmpty(approved.message);
            Assert.False(deleted.success);
            Assert.NotEmpty(deleted.message);
            Assert.DoesNotContain(unknown.Split('\n'), l => l.Contains("UPDATE") || l.Contains("DELETE"));
        }

        /// <summary>
        /// The price sheet's lines are loaded for a sheet the database doesn't hold (no master row, no branch list) as
        /// an empty grid; the item picker reads each item's scheme price from the store's price row first.
        /// </summary>
        [Fact]
        public void PriceSheet_DetailsOfUnknownSheet_ItemPickerReadsStoreSchemePrice()
        {
            var controller = new PXController();
            GridResponseDTO<PXDetailDTO> details = null;
            GridResponseDTO<PXItemDTO> items = null;

            _sql.LogOf(() => details = controller.QueryDetails(JObject.FromObject(new { sheetNo = "PX000024010009", rows = 20, page = 1 })));
            string log = _sql.LogOf(() => items = controller.LoadSelectItems(JObject.FromObject(new { rows = 20, page = 1, id = "B1", type = "brand" })));

            Assert.True(details.success, details.message);
            Assert.Empty(details.rows);
            Assert.True(items.success, items.message);
            Assert.Contains("ISNULL(bp.scheme_price,ii.scheme_price) as scheme_price", log);
        }

        /// <summary>
        /// The item export of an empty catalogue answers that there is nothing to export and starts nothing; a batch
        /// of the export reads only the columns asked for, between the positions given.
        /// </summary>
        [Fact]
        public void ItemExport_EmptyCatalogueAnswersNoData_ABatchReadsTheColumnsAskedFor()
        {
            ExportResponseDTO res = null;

            string count = _sql.LogOf(() => res = new BaseItemListController().ExportItemInfo(new JObject()));
            string batch = _sql.LogOf(() => new BaseItemListAppService().Query(20000, 30000, "1001", new List<string> { "item_no", "brand_name", "pro_code10" }));

            Assert.Equal(2, res.state);
            Assert.Equal("无导出数据", res.message);
            Assert.Contains("SELECT COUNT(1) FROM t_bd_item_info", count);
            string query = batch.Split('\n').Single(l => l.Contains("ROW_NUMBER()"));
            Assert.Contains("SELECT item_no, brand_name, pro_code10 FROM", query);
            Assert.Contains("type_no = 'SF' AND code_id = a.pro_code10", query);
            Assert.Contains("@start=20000, @end=30000", query);
        }

        /// <summary>
        /// The bundle item list (a plain Web API controller) reads the bundle-type items whose name or code holds the
        /// text, with whether each has components.
        /// </summary>
        [Fact]
        public void BundleItems_AreReadByNameOrCode()
        {
            List<object> rows = null;

            string log = _sql.LogOf(() => rows = new ItemComposeController().QueryOrders("衬衫"));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("[t_bd_item_combsplit]"));
            Assert.Contains("IN (N'1', N'2', N'3', N'4')", query);
            Assert.Contains("N'%衬衫%'", query);
        }
    }
}
