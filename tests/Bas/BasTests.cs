using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Bas.ClothProperty;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Bas
{
    /// <summary>
    /// Base-data jobs (item query, clothing properties) through their application services, against the SQL Server
    /// stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class BasTests
    {
        private readonly SqlStandIn _sql;

        public BasTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// The item query sends the SQL built from the request's conditions, with the prices of the chosen store.
        /// </summary>
        [Fact]
        public void ItemQuery_SendsConditionsAsParameters()
        {
            var conditions = JObject.FromObject(new { item_no = "A1", item_clsno = "01", branch_no = "0002" })
                .Properties().ToDictionary(p => p.Name, p => p.Value);
            List<RptItemQueryDTO> rows = null;

            string log = _sql.LogOf(() => rows = new RptItemQueryAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("FROM t_bd_item_barcode x inner join t_bd_item_info a"));
            Assert.Contains("b.branch_no like '0002%'", query);
            Assert.Contains("AND a.item_no like @item_no", query);
            Assert.Contains("@item_no=N'%A1%'", query);
            Assert.Contains("@item_clsno=N'01%'", query);
        }

        /// <summary>
        /// The self-purchase list reads the store's items that are enabled for self-purchase.
        /// </summary>
        [Fact]
        public void SelfpurchaseList_ReadsTheStoresEnabledItems()
        {
            var param = new Dictionary<string, JToken> { { "branch_no", "0001" } };
            int total = -1;
            List<SelfpurchaseInfoDTO> rows = null;

            string log = _sql.LogOf(() => rows = new SelfpurchaseInfoAppService().LoadData(param, null, 1, 20, null, null, out total));

            Assert.Empty(rows);
            Assert.Equal(0, total);
            string query = log.Split('\n').Single(l => l.Contains("from t_pc_branch_price as pc"));
            Assert.Contains("si.status = '1'", query);
            Assert.Contains("@branch_no=N'0001'", query);
        }

        /// <summary>
        /// Moving items to a supplier the database doesn't hold is refused and nothing is updated.
        /// </summary>
        [Fact]
        public void SelfpurchaseUpdate_UnknownSupplier_IsRefused()
        {
            var data = new Dictionary<string, JToken>
            {
                { "supcust_no", "G9" },
                { "details", JArray.FromObject(new[] { new { item_no = "A1" } }) }
            };
            string err = null;
            bool ok = true;

            string log = _sql.LogOf(() => ok = new SelfpurchaseInfoAppService().Update(data, "1002", "张三", "0001", "一店", ref err));

            Assert.False(ok);
            Assert.Equal("供应商[G9]不存在!", err);
            Assert.DoesNotContain("t_pc_branch_price", log);
        }

        /// <summary>
        /// A new colour is checked for a repeated code and name, then written in one transaction.
        /// </summary>
        [Fact]
        public void ColourInsert_ChecksThenWritesInOneTransaction()
        {
            string err = null;
            var dto = new ClothColorDetailDTO { color_id = "R1", color_name = "大红" };

            string log = _sql.LogOf(() => Assert.NotNull(new ClothColorAppService().Insert(dto, "1001", "管理员", "0000", "总部", ref err)));

            Assert.Null(err);
            string[] lines = log.Split('\n');
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int insert = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_bd_color_code]"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < insert && insert < commit, log);
            Assert.True(Array.FindIndex(lines, l => l.Contains("t_bd_color_code") && l.Contains("N'大红'")) < insert);
            Assert.Contains("N'R1'", lines[insert]);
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
        /// Adding colours to a colour group writes the colours the group doesn't hold yet.
        /// </summary>
        [Fact]
        public void ColourGroupAddColor_WritesTheNewColours()
        {
            var colours = new List<ClothColorGroupDetailDTO>
            {
                new ClothColorGroupDetailDTO { color_group_id = "G1", color_id = "R1" },
                new ClothColorGroupDetailDTO { color_group_id = "G1", color_id = "B2 " }
            };

            string log = _sql.LogOf(() => new ClothColorGroupAppService().AddColor(colours));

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
            string err = "";
            bool ok = true;

            string log = _sql.LogOf(() => ok = new ClothSizeGroupAppService().DeleteSize("M", "G1", ref err));

            Assert.False(ok);
            Assert.NotEqual("", err);
            Assert.Contains("DELETE [dbo].[t_bd_size_group_detail]", log);
        }

        /// <summary>
        /// A size group's sizes are read for that group only, a page at a time.
        /// </summary>
        [Fact]
        public void SizeGroupDetails_AreReadForTheGroup()
        {
            int total = -1;
            List<ClothSizeGroupDetailDTO> rows = null;

            string log = _sql.LogOf(() => rows = new ClothSizeGroupAppService().LoadGroupDetailData("G1", 1, 10, true, out total));

            Assert.Empty(rows);
            Assert.Equal(0, total);
            Assert.Contains("t_bd_size_group_detail", log);
            Assert.Contains("N'G1'", log);
        }
    }
}
