using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Prc;
using EVMETOR.ESHOP5.Application.WeiXin;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Adm;
using EVMETOR.ESHOP5.WebApi.Prc;
using EVMETOR.ESHOP5.WebApi.TS;
using EVMETOR.ESHOP5.WebApi.WeiXin;
using EVMETOR.ESHOP5.WebApi.Yun;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Small
{
    /// <summary>
    /// The small modules (Adm, Prc, TS, WeiXin, Yun) through their controllers, called in process behind the
    /// licence check (an operator logged in), against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class SmallModuleTests
    {
        private readonly SqlStandIn _sql;

        public SmallModuleTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        /// <summary>
        /// The approval settings list filters sheet types by number or name; without rows it answers the code's message.
        /// </summary>
        [Fact]
        public void AdmAuditBaseSet_LoadData_FiltersByQueryText()
        {
            GridResponseDTO<AuditBaseSetDTO> res = null;

            string log = _sql.LogOf(() => res = new AuditBaseSetController().LoadData(JObject.FromObject(new { rows = 20, page = 1, query = "PO" })));

            Assert.True(res.success, res.message);
            Assert.Equal(0, res.total);
            string query = log.Split('\n').First(l => l.Contains("[t_au_project_master]"));
            Assert.Contains("N'%PO%'", query);
            Assert.Equal(string.Format(Message.ArgNull, "rows"), new AuditBaseSetController().LoadData(JObject.FromObject(new { page = 1 })).message);
        }

        /// <summary>
        /// The approval centre lists a transaction type's projects and the operator's flows, and refuses to open a flow
        /// the database doesn't hold.
        /// </summary>
        [Fact]
        public void AdmAuditCenter_ListsProjectsAndFlows_RefusesUnknownFlow()
        {
            var controller = new AuditCenterController();
            QueryListResponseDTO<ProjectDTO> projects = null;
            JObject flows = null;
            QueryOneResponseDTO<AuditFlowDTO> flow = null;

            string log = _sql.LogOf(() =>
            {
                projects = controller.LoadProjects(JObject.FromObject(new { transType = "PO" }));
                flows = controller.LoadAuditFlows(JObject.FromObject(new { sheet_id = "PO", is_audited = "0", sheet_no = "" }));
                flow = controller.QueryFlow(JObject.FromObject(new { sheet_no = "PO00012401010001", au_id = 1 }));
            });

            Assert.Empty(projects.data);
            Assert.True((bool)flows["success"], (string)flows["message"]);
            Assert.Equal(0, (int)flows["total"]);
            Assert.False(flow.success);
            Assert.Equal("【PO00012401010001-1】单据审批流数据不存在！", flow.message);
            string[] lines = log.Split('\n');
            Assert.Contains(lines, l => l.Contains("[t_au_project_master]") && l.Contains("[trans_type]") && l.Contains("N'PO'"));
            Assert.Contains(lines, l => l.Contains("[t_au_sheet_auditflow]") && l.Contains("[t_au_project_operlist]") && l.Contains("N'1001'"));
        }

        /// <summary>
        /// The transfer-information report is limited to the login branch, whatever the request says.
        /// </summary>
        [Fact]
        public void AdmDIInformation_Query_LimitsToTheLoginBranch()
        {
            GridResponseDTO<DIInformationQueryDTO> res = null;

            string log = _sql.LogOf(() => res = new DIInformationQueryController().Query(JObject.FromObject(new { rows = 20, page = 1, gridFlag = "DIInformationQuery", sheet_no = "DO01" })));

            Assert.True(res.success, res.message);
            string page = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("t_im_sheet_master"));
            Assert.Contains("LEFT(d_branch_no, 4) LIKE @branch_no", page);
            Assert.Contains("@branch_no=N'0000%'", page);
            Assert.Contains("@sheet_no=N'DO01%'", page);
        }

        /// <summary>
        /// A sales guide sees the gift certificates of no member or of their own members only.
        /// </summary>
        [Fact]
        public void PrcGiftCertificates_Query_SalesGuideSeesOwnMembers()
        {
            var gvar = TestSession.LogIn("2001", "0001");
            gvar.Sale_flag = true;
            gvar.Sale_id = "S01";
            GridResponseDTO<RptGiftCertificateQueryAllDTO> res = null;

            string log = _sql.LogOf(() => res = new RptGiftCertificateQueryAllController().Query(JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptGiftCertificateQueryAll", status = "1", card_id = "V01" })));

            Assert.True(res.success, res.message);
            string page = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("t_rm_gift_certificate"));
            Assert.Contains("b.sale_id = @sale_id", page);
            Assert.Contains("@sale_id=N'S01'", page);
            Assert.Contains("@card_id=N'V01%'", page);
            Assert.Contains("@status=N'1%'", page);
        }

        /// <summary>
        /// The screen start-up looks the plan up and refuses a plan the database doesn't hold.
        /// </summary>
        [Fact]
        public void TSTouping_InitializeData_UnknownPlan_IsRefused()
        {
            QueryOneResponseDTO<InitializeDTO> res = null;

            string log = _sql.LogOf(() => res = new ToupingController().InitializeData(JObject.FromObject(new { plan_no = "TS0001" })));

            Assert.False(res.success);
            Assert.Equal("不存在的投屏方案,请联系管理员", res.message);
            Assert.Contains(log.Split('\n'), l => l.Contains("[t_ts_plan_info]") && l.Contains("N'TS0001'"));
        }

        /// <summary>
        /// The screen's salesman ranking takes the best sellers: the top rows are picked by sales, highest first.
        /// </summary>
        [Fact]
        public void TSTouping_SalesmanRanking_TakesTheBestSellers()
        {
            ListChartResponseDTO<List<ItemDto>> res = null;

            string log = _sql.LogOf(() => res = new ToupingController().TopSalemanSaleList3(JObject.FromObject(new { pageSize = 5 })));

            Assert.True(res.success, res.message);
            Assert.Contains(log.Split('\n'), l => l.Contains("select top(5) sale_id") && l.Contains("group by sale_id order by SaleAmount desc)"));
        }

        /// <summary>
        /// The mobile-shop order report sends the date range, branch and order number as parameters.
        /// </summary>
        [Fact]
        public void WeiXinScanOrders_Query_SendsConditionsAsParameters()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "WScanOrderQuery", beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001", sheet_no = "W01" });
            GridResponseDTO<WScanOrderQueryDTO> res = null;

            string log = _sql.LogOf(() => res = new WScanOrderQueryController().Query(data));

            Assert.True(res.success, res.message);
            string page = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("wxasf_order_master"));
            Assert.Contains("a.branch_no like @branch_no", page);
            Assert.Contains("@branch_no=N'0001%'", page);
            Assert.Contains("a.orderno=@sheet_no", page);
            Assert.Contains("@sheet_no=N'W01'", page);
        }

        /// <summary>
        /// A cloud report is found by its menu: an unknown menu answers the code's message, and no menu is asked for.
        /// </summary>
        [Fact]
        public void YunReport_Query_FindsTheReportByItsMenu()
        {
            GridResponseDTO<BaseReportDTO> res = null;

            string log = _sql.LogOf(() => res = new YunReportController().Query(JObject.FromObject(new { rows = 20, page = 1, menuId = "Y001" })));

            Assert.False(res.success);
            Assert.Equal("未能找到报表参数信息！", res.message);
            Assert.Contains(log.Split('\n'), l => l.Contains("[t_yun_report]") && l.Contains("N'Y001'"));
            Assert.Equal(string.Format(Message.ArgNull, "menuId"), new YunReportController().Query(JObject.FromObject(new { rows = 20, page = 1 })).message);
        }

        /// <summary>
        /// The TV screens' map comes only with a registration: the code (vafunc_27) is read and, none being stored,
        /// the screen answers unregistered without loading the shops.
        /// </summary>
        [Fact]
        public void TSOperationTV_GetGeoInfo_Unregistered_IsNotAuthorised()
        {
            EVMETOR.ESHOP5.Application.GeoInfoDTO dto = null;

            string log = _sql.LogOf(() => dto = new OperationTVController().GetGeoInfo());

            Assert.False(dto.IsAuthorize);
            Assert.Null(dto.List);
            Assert.Contains(log.Split('\n'), l => l.Contains("[t_sys_system]") && l.Contains("N'vafunc_27'"));
            Assert.DoesNotContain(log.Split('\n'), l => l.Contains("t_bd_branch_info"));
        }

        /// <summary>
        /// A picking voucher of 200 lines goes to the server in commands within its limit of 2100 parameters (11 a
        /// line), each line sent once.
        /// </summary>
        [Fact]
        public void PickingInsert_LongVoucher_StaysWithinTheServersParameterLimit()
        {
            var lines = Enumerable.Range(1, 200).Select(n => new PickingVoucherDetail { sheet_no = "JH0001", item_no = "I" + n.ToString("000"), real_qty = 1 }).ToList();
            string msg = null;

            string log = _sql.LogOf(() => new PubFuncAppService().InsertPickingItemsFJXT(lines, out msg));

            Assert.Equal(string.Empty, msg);
            string[] inserts = log.Split('\n').Where(l => l.Contains("insert into t_jh_sheet_detail")).ToArray();
            Assert.Equal(200, inserts.Length);
            Assert.DoesNotContain(inserts, l => l.Contains("@item_no_191="));
            Assert.All(lines, x => Assert.Single(inserts, l => l.Contains("=N'" + x.item_no + "'")));
        }
    }
}
