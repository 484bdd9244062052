using System.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Rpt;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.WebApi
{
    /// <summary>
    /// BaseReportController's actions called in process, as the route hands a request on once the licence check has
    /// passed: an operator logged in (GlobalContext.Gvar), the SQL Server stand-in as an empty database.
    /// </summary>
    [Collection("sql")]
    public class ReportControllerTests
    {
        private readonly SqlStandIn _sql;

        public ReportControllerTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        /// <summary>
        /// A report's Query takes the totals first (the row count and the totals row, kept in the session), then the
        /// page: page 2 of 20 rows is the row range 21..40, with the request's conditions as parameters.
        /// </summary>
        [Fact]
        public void ReportQuery_SendsTheSumAndThePageAndReturnsTheGrid()
        {
            var data = JObject.FromObject(new { rows = 20, page = 2, gridFlag = "RptBadsaleItem", beginDate = "2024-01-01", endDate = "2024-01-31", item_no = "10", an_qty = "2" });
            GridResponseDTO<RptBadsaleItemDTO> res = null;

            string log = _sql.LogOf(() => res = new RptBadsaleItemController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.Equal(0, res.total);
            Assert.Single(res.footer);
            string[] lines = log.Split('\n');
            Assert.Contains(lines, l => l.Contains("SELECT COUNT(1) AS total") && l.Contains("@item_no=N'10%'"));
            string page = lines.Single(l => l.Contains("ROW_NUMBER() OVER"));
            Assert.Contains("@__beginPosition=21", page);
            Assert.Contains("@__endPosition=40", page);
            Assert.Contains("@an_qty=2", page);
        }

        [Fact]
        public void ReportQuery_WithoutRows_AnswersWhichArgumentIsMissing()
        {
            var data = JObject.FromObject(new { page = 1, gridFlag = "RptBadsaleItem" });

            GridResponseDTO<RptBadsaleItemDTO> res = new RptBadsaleItemController().Query(data);

            Assert.False(res.success);
            Assert.Equal(string.Format(Message.ArgNull, "rows"), res.message);
        }

        /// <summary>
        /// The TV show setting lists a group's items for the sales platform branch the client picked, not for the
        /// operator's own branch.
        /// </summary>
        [Fact]
        public void TVShowItemsByGroup_TakeTheRequestedBranch()
        {
            var data = JObject.FromObject(new { group_id = 3, branch_no = "0002" });

            string log = _sql.LogOf(() => new ItemTVShowSetController().QueryItemsByGroup(data));

            Assert.Contains("@branch_no=N'0002'", log);
        }
    }
}
