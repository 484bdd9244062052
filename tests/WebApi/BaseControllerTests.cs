using System.Linq;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Fim;
using EVMETOR.ESHOP5.WebApi.Rpt;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.WebApi
{
    /// <summary>
    /// The base controllers' actions called in process, as the route hands a request on once the licence check has
    /// passed: an operator logged in (GlobalContext.Gvar), the SQL Server stand-in as an empty database.
    /// </summary>
    [Collection("sql")]
    public class BaseControllerTests
    {
        private readonly SqlStandIn _sql;

        public BaseControllerTests(SqlStandIn sql)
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
        /// Approving or deleting a sheet the database doesn't hold answers with the sheet's number and writes nothing.
        /// </summary>
        [Fact]
        public void SheetApproveAndDelete_OfAnUnknownSheet_AreRefused()
        {
            const string sheetNo = "NG00012401010001";
            ApproveResponseDTO<NGMasterDTO> approved = null;
            DeleteResponseDTO deleted = null;

            string log = _sql.LogOf(() =>
            {
                approved = new NGController().ApproveSheet(JObject.FromObject(new { master = new { sheet_no = sheetNo }, details = new object[0] }));
                deleted = new NGController().DeleteSheet(JObject.FromObject(new { sheetNoList = new[] { sheetNo } }));
            });

            Assert.False(approved.success);
            Assert.Equal(string.Format(Message.SheetNoNotExist, sheetNo), approved.message);
            Assert.False(deleted.success);
            Assert.Equal(string.Format(Message.SheetNoNotExist, sheetNo), deleted.message);
            Assert.Contains("@p__linq__0=N'" + sheetNo + "'", log);
            Assert.DoesNotContain(log.Split('\n'), l => l.Contains("UPDATE") || l.Contains("DELETE"));
        }
    }
}
