using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.TS;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Common
{
    /// <summary>
    /// The common look-ups, grid settings, TV groups, public functions and TV plans through their controllers and
    /// services, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class CommonServiceTests
    {
        private readonly SqlStandIn _sql;

        public CommonServiceTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        /// <summary>
        /// The supplier grid asks for suppliers of the class and text given, and an empty database answers none.
        /// </summary>
        [Fact]
        public void QuerySupplies_SendsClassAndTextConditions()
        {
            int total = -1;
            List<SupplyDTO> rows = null;
            var param = new Dictionary<string, string> { { "OperId", "1001" }, { "branch_no", "0000" } };

            string log = _sql.LogOf(() => rows = new CommonAppService().QuerySupplies("01", "abc", 1, 20, "", "0000", ref total, param));

            Assert.Empty(rows);
            Assert.Equal(0, total);
            Assert.Contains("t_bd_supcust_info", log);
            Assert.Contains("N'S'", log);
            Assert.Contains("abc", log);
        }

        /// <summary>
        /// A store (not head office) of a chain sees only head-office suppliers: the authorisation of each supplier
        /// is asked for against the header branch, and none is granted in an empty database.
        /// </summary>
        [Fact]
        public void SupCustGrant_StoreOfChain_KeepsHeadOfficeSuppliersOnly()
        {
            var list = new List<SupplyDTO> { new SupplyDTO { id = "S1", branch_no = "0000" }, new SupplyDTO { id = "S2", branch_no = "0001" } };
            var conditions = new Dictionary<string, string> { { "OperId", "1002" }, { "branch_no", "0001" }, { "BranchHeader", "0000" }, { "IsBranchLeague", "false" } };
            List<SupplyDTO> kept = null;

            string log = _sql.LogOf(() => kept = new CommonAppService().SupCustGrant(conditions, list));

            Assert.Equal(new[] { "S1" }, kept.Select(s => s.id));
            Assert.All(list, s => Assert.Equal("0", s.authorized));
            Assert.Contains("t_bd_branch_supcust_auth", log);
        }

        /// <summary>
        /// The administrator (1001) is not filtered by supplier authorisation, and nothing is asked of the database.
        /// </summary>
        [Fact]
        public void SupCustGrant_Administrator_LeavesListUnchanged()
        {
            var list = new List<SupplyDTO> { new SupplyDTO { id = "S2", branch_no = "0001" } };
            var conditions = new Dictionary<string, string> { { "OperId", "1001" }, { "branch_no", "0001" } };

            string log = _sql.LogOf(() => list = new CommonAppService().SupCustGrant(conditions, list));

            Assert.Single(list);
            Assert.DoesNotContain("t_bd_branch_supcust_auth", log);
        }

        /// <summary>
        /// A customer code that the database doesn't hold answers 0 with the code's own message.
        /// </summary>
        [Fact]
        public void QueryBalanceCustomerById_UnknownCustomer_ReportsNotFound()
        {
            CustomerDTO customer;
            string msg;
            int count = -1;

            string log = _sql.LogOf(() => count = new CommonAppService().QueryBalanceCustomerById("C01", "0000", "", "1001", "0", false, "", out customer, out msg));

            Assert.Equal(0, count);
            Assert.Contains("t_bd_supcust_info", log);
            Assert.Contains("C01", log);
        }

        /// <summary>
        /// A blank customer code is refused before any query.
        /// </summary>
        [Fact]
        public void QueryBalanceCustomerById_BlankCode_AsksNothing()
        {
            CustomerDTO customer;
            string msg;

            string log = _sql.LogOf(() => Assert.Equal(0, new CommonAppService().QueryBalanceCustomerById(" ", "0000", "", "1001", "0", false, "", out customer, out msg)));

            Assert.DoesNotContain("t_bd_supcust_info", log);
        }

        /// <summary>
        /// A public-function call names a stored procedure: its parameters are looked up first, and a procedure the
        /// database doesn't hold is reported, not run.
        /// </summary>
        [Fact]
        public void GetPubFuncData_UnknownProcedure_ReportsIt()
        {
            string msg = null;
            System.Data.DataTable dt = null;

            string log = _sql.LogOf(() => dt = new PubFuncAppService().GetPubFuncData("pr_test_report", JObject.Parse("{\"branch_no\":\"0001\"}"), out msg));

            Assert.Null(dt);
            Assert.Equal("存储过程pr_test_report不存在", msg);
            Assert.Contains("sys.procedures", log);
            Assert.Contains("pr_test_report", log);
            Assert.DoesNotContain("exec pr_test_report", log);
        }

        /// <summary>
        /// A TV plan without templates answers null, which the TV screen reports as a plan without templates.
        /// </summary>
        [Fact]
        public void GetPlanTemplates_PlanWithoutTemplates_IsNull()
        {
            string log = _sql.LogOf(() => Assert.Null(new PlanInfoAppService().GetPlanTemplates("TS0001")));

            Assert.Contains("t_ts_plan_template", log);
            Assert.Contains("TS0001", log);
        }

        /// <summary>
        /// The mobile stock-check look-up pages the unapproved checks that match the text (in sheet order, as paging
        /// needs); without rows it answers the code's own message.
        /// </summary>
        [Fact]
        public void CheckNoLookup_SendsTheTextAndPagesTheChecks()
        {
            QueryListResponseDTO<CheckNoDTO> res = null;

            string log = _sql.LogOf(() => res = new CommonController().MQueryCheckNos(JObject.FromObject(new { rows = 20, page = 2, query = "PD01" })));

            Assert.True(res.success, res.message);
            Assert.Empty(res.data);
            string page = log.Split('\n').Single(l => l.Contains("t_im_check_init") && l.Contains("ORDER BY"));
            Assert.Contains("CHARINDEX(LTRIM(RTRIM(@p__linq__0)), [Extent1].[sheet_no])", page);
            Assert.Contains("@p__linq__0=N'PD01'", page);
            Assert.Contains("ORDER BY [Project1].[sheet_no] ASC) OFFSET 20 ROWS", page);
            var noRows = new CommonController().MQueryCheckNos(JObject.FromObject(new { page = 1 }));
            Assert.Equal(string.Format(Message.ArgNull, "rows"), noRows.message);
        }

        /// <summary>
        /// The phone's item look-ups send what was typed as parameters: the item search (capped at the rows asked
        /// for), the scan that first tries the text as a barcode, the store stock and sales of an item, and the colours
        /// and sizes of an item's barcodes; an empty database answers the code's own not-found messages.
        /// </summary>
        [Fact]
        public void MobileItemLookups_SendTheirConditionsAsParameters()
        {
            QueryListResponseDTO<MItemDTO> items = null;
            ResultResponse<MItemDTO> scanned = null;
            QueryListResponseDTO<MSaleInfoDTO> sales = null;
            QueryListResponseDTO<object> colors = null;

            string log = _sql.LogOf(() =>
            {
                items = new CommonController().MQueryItems(JObject.FromObject(new { searchVal = "6901", topNum = "5", transNo = "SO" }));
                scanned = new CommonController().MQueryItemsOrOneItemBarcode(JObject.FromObject(new { searchVal = "6902", topNum = "5", transNo = "SO" }));
                sales = new CommonController().MQueryItemSaleInfo(JObject.FromObject(new { item_no = "6903", branch_no = "" }));
                colors = new CommonController().GetColorAndSizeByIteimNo(JObject.FromObject(new { item_no = "6904" }));
                new CommonController().GetChineseCap(JObject.FromObject(new { chrstr = " 超市商品 " }));
            });

            Assert.Null(items.data);
            Assert.Equal("商品【6901】不存在！", items.message);
            Assert.False(scanned.IsSuccess);
            Assert.Equal("商品【6902】不存在！", scanned.Message);
            Assert.Null(sales.data);
            Assert.True(colors.success, colors.message);
            Assert.Equal(5, colors.data.Count);
            string[] lines = log.Split('\n');
            Assert.Contains(lines, l => l.Contains("TOP (5)") && l.Contains("[item_no] LIKE @p__linq__0") && l.Contains("@p__linq__0=N'%6901%'"));
            Assert.Contains(lines, l => l.Contains("FROM [dbo].[t_bd_item_barcode]") && l.Contains("@p__linq__0=N'6902'"));
            Assert.Contains(lines, l => l.Contains("t_im_branch_stock") && l.Contains("@item_no=N'6903'") && l.Contains("@branch_no=N'0000'"));
            Assert.Contains(lines, l => l.Contains("[dbo].[t_bd_size_group_detail]") && l.Contains("@p__linq__0=N'6904'"));
            Assert.Contains(lines, l => l.Contains("dbo.f_get_zjm(@strchar)") && l.Contains("@strchar=N'超市商品'"));
            Assert.Equal(new[] { "" }, new CommonController().GetChineseCap(new JObject()).data);
        }

        /// <summary>
        /// An operator's grid columns are written under his id; loading a grid in a display mode keeps the mode, and a
        /// CR grid without a kept mode answers its own default.
        /// </summary>
        [Fact]
        public void GridSettings_SaveColumnsAndKeepTheMode()
        {
            var data = JObject.FromObject(new { flag = "POGrid", configs = new[] { new { flag = "POGrid", field = "item_no", title = "货号", width = 120, orderIndex = 1 } } });
            BaseResponseDTO saved = null, loaded = null;

            string log = _sql.LogOf(() =>
            {
                saved = new GridCommonController().SaveGridConfig(data);
                loaded = new GridCommonController().LoadGridColumns(JObject.FromObject(new { flag = "POGrid", gridPattern = "Multiple" }));
            });

            Assert.True(saved.success, saved.message);
            Assert.True(loaded.success, loaded.message);
            string[] lines = log.Split('\n');
            Assert.Contains(lines, l => l.Contains("INSERT [dbo].[t_sys_grid_column_setting]") && l.Contains("N'item_no'") && l.Contains("N'1001'") && l.Contains("N'货号'"));
            Assert.Contains(lines, l => l.Contains("INSERT [dbo].[t_sys_grid_pattern]") && l.Contains("N'Multiple'"));
            Assert.Equal("retailPriceRebate", new GridCommonController().GetSheetPattern("CRGrid").message);
        }

        /// <summary>
        /// The TV group list is queried with the search text, and a new group is checked and written in one
        /// transaction.
        /// </summary>
        [Fact]
        public void TvGroups_QueryAndInsert()
        {
            GridResponseDTO<ItemShowGroupYDTO> rows = null;
            InsertResponseDTO<ItemShowGroupDTO> added = null;

            string log = _sql.LogOf(() =>
            {
                rows = new ItemShowGroupController().LoadData(JObject.FromObject(new { rows = 20, page = 1, query = "新品" }));
                added = new ItemShowGroupController().Insert(JObject.FromObject(new { entity = new { group_name = "新品", memo = "春季" } }));
            });

            Assert.True(rows.success, rows.message);
            Assert.Empty(rows.rows);
            Assert.True(added.success, added.message);
            string[] lines = log.Split('\n');
            Assert.Contains(lines, l => l.Contains("t_bd_tv_show_group") && l.Contains("N'%新品%'"));
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int insert = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_bd_tv_show_group]"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < insert && insert < commit, log);
            Assert.Contains("N'春季'", lines[insert]);
        }

        /// <summary>
        /// Picking items for a TV screen by class reads the item archive with the class given; the prices and stock the
        /// screen shows are part of the same query.
        /// </summary>
        [Fact]
        public void TvItems_PickByClass_QueriesTheItemsOfTheClass()
        {
            GridResponseDTO<BaseItemDTO> dto = null;

            string log = _sql.LogOf(() => dto = new ItemTVShowSetController().LoadSelectItems(
                JObject.FromObject(new { rows = 20, page = 1, id = "0101", type = "cls", branchNo = "0001" })));

            Assert.True(dto.success, dto.message);
            Assert.Empty(dto.rows);
            Assert.Contains("t_bd_item_info", log);
            Assert.Contains("0101", log);
        }

        /// <summary>
        /// A store's report picker pages its stores: the total is the number of matches, and the search text and class
        /// stay in the query that the store's own branch header narrows.
        /// </summary>
        [Fact]
        public void BranchPicker_ReportQueryOfAStore_CountsTheMatchesOfTheText()
        {
            GridResponseDTO<BranchDTO> res = null;
            TestSession.LogIn(branchNo: "0001");

            string log = _sql.LogOf(() => res = new CommonController().QueryBranches(JObject.FromObject(
                new { rows = 20, page = 2, query = "东门", clsNo = "01", tradeType = "", filterTradeType = "", isRptQuery = "1" })));

            Assert.True(res.success, res.message);
            Assert.Equal(0, res.total);
            string page = log.Split('\n').Single(l => l.Contains("t_bd_branch_info") && l.Contains("OFFSET"));
            Assert.Contains("N'东门'", page);
            Assert.Contains("N'0001'", page);
        }

        /// <summary>
        /// The second page of pay ways is read once, 20 rows past the first.
        /// </summary>
        [Fact]
        public void PayWays_SecondPage_SkipsOnePage()
        {
            GridResponseDTO<PayWayDTO> res = null;

            string log = _sql.LogOf(() => res = new CommonController().QueryPayWayWithType(JObject.FromObject(new { rows = 20, page = 2, payFlag = "0" })));

            Assert.True(res.success, res.message);
            string page = log.Split('\n').Single(l => l.Contains("t_bd_payment_info") && l.Contains("OFFSET"));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(page, "OFFSET"));
            Assert.Contains("OFFSET 20 ROWS", page);
        }

        /// <summary>
        /// Without stored message settings, today's member messages go out at their own default hour (12), not at the
        /// time of yesterday's messages.
        /// </summary>
        [Fact]
        public void AutoMessSetting_Defaults_TodaysMessagesAtNoon()
        {
            QueryOneResponseDTO<AutoMessSettingDTO> res = null;

            string log = _sql.LogOf(() => res = new CommonController().QueryAutoMessSetting(new JObject()));

            Assert.True(res.success, res.message);
            Assert.Equal("12", res.data.TodaysendTime);
            Assert.Equal("12:00:00", res.data.Giftime);
            Assert.Contains("N'TodaysendTime'", log);
        }
    }
}
