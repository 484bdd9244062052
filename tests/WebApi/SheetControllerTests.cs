using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Fim;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.WebApi
{
    /// <summary>
    /// BaseSheetController's actions called in process behind the licence check, an operator logged in, against the
    /// SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class SheetControllerTests
    {
        private readonly SqlStandIn _sql;

        public SheetControllerTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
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
