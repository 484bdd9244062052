using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.DCM;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.DCM
{
    /// <summary>
    /// Distribution (DCM) jobs through their application services, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class DcmServiceTests
    {
        private readonly SqlStandIn _sql;

        public DcmServiceTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        private static Dictionary<string, JToken> Conditions(object values)
        {
            return JObject.FromObject(values).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        /// <summary>
        /// The direct-delivery report by branch sends the SQL built from the request's conditions and returns the grid.
        /// </summary>
        [Fact]
        public void DirectDeliveryBranchReport_SendsConditionsAsParameters()
        {
            var service = new RptDirectDeliveryQueryBranchAppService();
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001", d_branch_no = "0002" });

            List<RptDirectDeliveryQueryBranchDTO> rows = null;
            string log = _sql.LogOf(() => rows = service.Query(1, 20, "branch_no", true, conditions, "1001", "0000", "0", false, "", null));

            Assert.Empty(rows);
            Assert.Contains("@branch_no=N'0001%'", log);
            Assert.Contains("@d_branch_no=N'0002%'", log);
        }

        /// <summary>
        /// Approving a transfer-apply (TA) sheet the database doesn't hold answers with the code's own message.
        /// </summary>
        [Fact]
        public void TASheetApprove_UnknownSheet_AnswersNotExist()
        {
            string err = "";
            TAMasterDTO approved = null;

            string log = _sql.LogOf(() => approved = new TAAppService().ApproveSheet(new TAMasterDTO { sheet_no = "TA000124010001" },
                new List<TADetailDTO>(), "1001", "管理员", "0001", "一店", ref err));

            Assert.Null(approved);
            Assert.Equal("单据TA000124010001不存在", err);
        }

        /// <summary>
        /// The replenish-trace report with subtotals (controller) limits a store's operator to the rows of his own
        /// store; the administrator is not limited.
        /// </summary>
        [Fact]
        public void ReplenishTraceGroupReport_LimitsAStoreOperatorButNotTheAdministrator()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptReplenishTraceStoreItemWithSubSum", beginDate = "2024-01-01", endDate = "2024-01-31" });
            const string ownStore = "left(aa.d_branch_no,4) = '0001'";

            TestSession.LogIn("2001", "0001");
            GridResponseDTO<RptReplenishTraceStoreBranchItemDTO> grid = null;
            string store = _sql.LogOf(() => { var c = new RptReplenishTraceStoreItemWithSubSumController(); c.CreateReportSum(data); grid = c.Query(data); });
            TestSession.LogIn(EVMETOR.ESHOP5.PublicComponent.GlobalVar.AdminId, "0001");
            string admin = _sql.LogOf(() => { var c = new RptReplenishTraceStoreItemWithSubSumController(); c.CreateReportSum(data); c.Query(data); });

            Assert.True(grid.success, grid.message);
            Assert.Contains(ownStore, store);
            Assert.Contains("@beginDate", store);
            Assert.DoesNotContain(ownStore, admin);
        }

        /// <summary>
        /// The distribution guide (controller) queries the out-branch's items for the in-branches given, with the
        /// branches as parameters; without in-branches it answers which argument is missing.
        /// </summary>
        [Fact]
        public void DistributionGuide_Query_SendsTheBranchesAndRequiresInBranches()
        {
            var controller = new DistributionGuideController();

            var missing = (BaseResponseDTO)controller.Query(JObject.FromObject(new { outBranch = "0000" }));
            string log = _sql.LogOf(() => controller.Query(JObject.FromObject(new { outBranch = "0000", inBranches = new[] { "0001", "0002" } })));

            Assert.False(missing.success);
            Assert.Equal(string.Format(Message.ArgNull, "inBranches"), missing.message);
            Assert.Contains("[t_bd_branch_info]", log);
            Assert.Contains("@out_branch=N'0000'", log);
        }

        /// <summary>
        /// The sheets a direct delivery (DO) can take over for a store are the approved, open transfer sheets (DY) it
        /// orders and the approved transfer applications (AP) it made, read in one query.
        /// </summary>
        [Fact]
        public void DirectDeliveryVouchers_ForAStore_ReadOpenTransferSheetsAndApplicationsInOneQuery()
        {
            int total = 0;
            List<DOVoucherNoDTO> rows = null;

            string log = _sql.LogOf(() => rows = new DOAppService().QuerySheetNoListForDY("2", "0001", false, "", "DY01", null, true, 1, 20, out total));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("[t_pm_sheet_master]"));
            Assert.Contains("[t_im_sheet_master]", query);
            Assert.Contains("UNION", query);
            Assert.Contains("N'DY'", query);
            Assert.Contains("N'AP'", query);
            Assert.Contains("N'%DY01%'", query);
            Assert.Contains("N'0001'", query);
        }
    }
}
