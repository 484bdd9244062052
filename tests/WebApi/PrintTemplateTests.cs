using EVMETOR.ESHOP5.WebApi.Rpt;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.WebApi
{
    /// <summary>
    /// The print-template actions of BaseController/BaseReportController called in process behind the licence check,
    /// with the built-in print data the web app ships (EVMETOR.ESHOP5.WebApi/PrintData) and the SQL Server stand-in as an empty database.
    /// </summary>
    [Collection("sql")]
    public class PrintTemplateTests
    {
        private readonly SqlStandIn _sql;

        public PrintTemplateTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        /// <summary>
        /// A report lists the built-in common template (number -1, the default while no saved one is) under its own page
        /// id, then the page's saved templates; a report with no built-in print columns answers the code's message.
        /// </summary>
        [Fact]
        public void ReportPrintTemplates_AreTheBuiltInOneAndTheSavedOnes()
        {
            var page = JObject.FromObject(new { page_id = "RptBadsaleItem" });
            JArray templates = null;

            string log = _sql.LogOf(() => templates = new RptBadsaleItemController().LoadPrintTemplates(page));
            JObject common = new RptBadsaleItemController().LoadReportCommonTemplate(page);

            JToken builtIn = Assert.Single(templates);
            Assert.Equal(-1m, (decimal)builtIn["temp_no"]);
            Assert.Equal("RptBadsaleItem", (string)builtIn["page_id"]);
            Assert.True((bool)builtIn["isDefault"]);
            Assert.Contains(log.Split('\n'), l => l.Contains("FROM t_sys_print_template WHERE page_id=@page_id") && l.Contains("@page_id=N'RptBadsaleItem'"));
            Assert.False((bool)common["success"]);
            Assert.Equal("没有设置默认打印列信息！", (string)common["message"]);

            // a sheet page with no template of its own lists the plain built-in one under its page id
            JToken sheetBuiltIn = Assert.Single(new EVMETOR.ESHOP5.WebApi.Pur.PIController().LoadPrintTemplates(JObject.FromObject(new { page_id = "PI" })));
            Assert.Equal("PI", (string)sheetBuiltIn["page_id"]);
        }

        /// <summary>
        /// Saving the built-in template as a new one takes the next number (1 over an empty table) and writes the
        /// template and its columns in one transaction.
        /// </summary>
        [Fact]
        public void SavePrintTemplate_FromTheBuiltInOne_InsertsItUnderTheNextNumber()
        {
            var controller = new RptBadsaleItemController();
            JToken template = controller.LoadPrintTemplates(JObject.FromObject(new { page_id = "RptBadsaleItem" }))[0];
            template["temp_name"] = "mine";
            var data = new JObject { ["template"] = template, ["detailColumns"] = JArray.FromObject(new[] { new { field = "item_no", title = "货号", width = 100, orderIndex = 0 } }) };
            JObject saved = null;

            string[] log = _sql.LogOf(() => saved = controller.SavePrintTemplate(data)).Split('\n');

            Assert.True((bool)saved["success"], (string)saved["message"]);
            Assert.Equal(1m, (decimal)saved["template"]["temp_no"]);
            Assert.Contains(log, l => l.Contains("SELECT ISNULL(MAX(temp_no),0)+1 FROM t_sys_print_template"));
            Assert.Contains(log, l => l.Contains("INSERT INTO t_sys_print_template") && l.Contains("@temp_no=1, @page_id=N'RptBadsaleItem', @temp_name=N'mine'"));
            Assert.Contains(log, l => l.Contains("INSERT INTO t_sys_print_column") && l.Contains("@field=N'item_no'"));
            Assert.Contains(log, l => l.Contains("COMMIT TRANSACTION"));
        }
    }
}
