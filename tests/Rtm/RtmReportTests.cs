using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi.Rtm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Rtm
{
    /// <summary>
    /// Retail (Rtm) reports and sheets through their application services, against the SQL Server stand-in (an empty
    /// database).
    /// </summary>
    [Collection("sql")]
    public class RtmReportTests
    {
        private readonly SqlStandIn _sql;

        public RtmReportTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        private static Dictionary<string, JToken> Conditions(object values)
        {
            return JObject.FromObject(values).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        /// <summary>
        /// An operator with no granted branch sees nothing in the sales analysis by top class: the totals are not
        /// asked for and the report's query matches no rows.
        /// </summary>
        [Fact]
        public void SaleAnalysisByTopClass_OperatorWithoutGrantedBranches_GetsNoRows()
        {
            List<RptSaleAnalysisClassDTO> rows = null;

            string log = _sql.LogOf(() => rows = new RptSaleAnalysisTopClassAppService()
                .Query(1, 20, null, true, Conditions(new { beginDate = "2024-01-01" }), "1002", "0000", "0", false, "", null));

            Assert.Empty(rows);
            Assert.DoesNotContain("SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt", log);
            Assert.Contains("WHERE 1 = 2", log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("LEFT(b.item_clsno, 2) AS item_clsno")));
        }

        /// <summary>
        /// The sales and stock summary counts head-office stock under the login's head office and store stock under
        /// its stores; with none in the database the store stock matches no store instead of breaking the query.
        /// </summary>
        [Fact]
        public void SaleStockSummary_HeadOfficeLogin_SplitsHeadOfficeAndStoreStock()
        {
            List<RptSaleStockSummaryDTO> rows = null;

            string log = _sql.LogOf(() => rows = new RptSaleStockSummaryAppService()
                .Query(1, 20, null, true, Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", item_no = "10" }), "1001", "0000", "0", false, "", null));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("hq_stock_qty") && l.Contains("ROW_NUMBER"));
            Assert.Contains("WHERE branch_no LIKE '0000%'", query);
            Assert.Contains("WHERE LEFT(branch_no, 4) IN ('')", query);
            Assert.Contains("@item_no=N'%10%'", query);
        }

        /// <summary>
        /// The unusual-sale report sums each ticket of the period; without a warning range set, no ticket is
        /// singled out by amount.
        /// </summary>
        [Fact]
        public void UnusualSaleFlow_WithoutWarningRange_ListsTicketsOfThePeriod()
        {
            var service = new RptUnusualSaleFlowService();
            List<RptUnusualSaleFlowDTO> rows = null;

            string log = _sql.LogOf(() => rows = service
                .Query(1, 20, null, true, Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001" }), "1001", "0000", "0", false, "", null));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("ROW_NUMBER") && l.Contains("a.flow_no, MIN(a.oper_date)"));
            Assert.Contains("GROUP BY LEFT(a.branch_no, 4), a.flow_no", query);
            Assert.Contains("AND a.branch_no LIKE @branch_no", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.DoesNotContain("@min_amt", query);
            var config = JObject.FromObject(service.GetSystemConfig());
            Assert.Equal(JTokenType.Null, config["min"].Type);
        }

        /// <summary>
        /// Setting the ticket warning range stores both bounds as system settings.
        /// </summary>
        [Fact]
        public void UnusualSaleFlow_SetWarningRange_StoresBothBounds()
        {
            string log = _sql.LogOf(() => Assert.True(new RptUnusualSaleFlowService().SetSystemConfig(100m, 500m)));

            string[] inserts = log.Split('\n').Where(l => l.Contains("INSERT [dbo].[t_sys_system]") && l.Contains("unusual_sale_")).ToArray();
            Assert.Equal(2, inserts.Length);
            Assert.Contains("N'unusual_sale_min_amt'", inserts[0]);
            Assert.Contains("N'100'", inserts[0]);
            Assert.Contains("N'unusual_sale_max_amt'", inserts[1]);
            Assert.Contains("N'500'", inserts[1]);
        }

        /// <summary>
        /// The sales analysis by branch class limits an ordinary operator at a store to that store, but not the
        /// administrator.
        /// </summary>
        [Fact]
        public void SaleAnalysisByBranchClass_LimitsOperatorsButNotTheAdministrator()
        {
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31" });
            ReportSumDTO<RptSaleAnalysisClassLDTO> sum;

            string admin = _sql.LogOf(() => new RptSaleAnalysisClassLAppService().CreateReportMapping(conditions, "1001", "0001", "0", false, "", out sum));
            string oper = _sql.LogOf(() => new RptSaleAnalysisClassLAppService().CreateReportMapping(conditions, "1002", "0001", "0", false, "", out sum));

            Assert.DoesNotContain("left(t_rm_daysum.branch_no,4)=", admin);
            Assert.Contains("left(t_rm_daysum.branch_no,4)='0001'", oper);
        }

        /// <summary>
        /// Saving a new expense (AO) sheet numbers it for the operator's branch, totals its fees and inserts master
        /// and fee lines in one transaction.
        /// </summary>
        [Fact]
        public void ExpenseSheet_SaveNew_InsertsMasterAndLinesInOneTransaction()
        {
            var master = new AOMasterDTO { branch_no = "0001", pay_way = "RMB", inout_flag = 1 };
            var lines = new List<AODetailDTO>
            {
                new AODetailDTO { row_id = 1, fee_code = "01", fee_amount = 12.5m },
                new AODetailDTO { row_id = 2, fee_code = "02", fee_amount = 7.5m }
            };
            string err = null;
            AOMasterDTO saved = null;

            string log = _sql.LogOf(() => saved = new AOAppService().SaveSheet(master, lines, null, null, null, "1001", "test", "0001", "一店", ref err));

            Assert.True(saved != null, err);
            Assert.StartsWith("AO0001" + DateTime.Now.ToString("yyMMdd"), saved.sheet_no);
            string[] sql = log.Split('\n');
            int begin = Array.FindIndex(sql, l => l.Contains("BEGIN TRANSACTION"));
            int insertMaster = Array.FindIndex(sql, l => l.Contains("INSERT [dbo].[t_fm_cash_master]"));
            int firstLine = Array.FindIndex(sql, l => l.Contains("INSERT [dbo].[t_fm_cash_detail]"));
            int lastLine = Array.FindLastIndex(sql, l => l.Contains("INSERT [dbo].[t_fm_cash_detail]"));
            int commit = Array.FindIndex(sql, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < insertMaster && insertMaster < commit && begin < firstLine && firstLine < lastLine && lastLine < commit, log);
        }

        /// <summary>
        /// Approving a payment-in (JK) sheet the database doesn't hold is refused with the sheet's number.
        /// </summary>
        [Fact]
        public void PayInSheet_ApproveUnknown_IsRefused()
        {
            string err = null;
            JKMasterDTO approved = null;

            string log = _sql.LogOf(() => approved = new JKAppService().ApproveSheet(new JKMasterDTO { sheet_no = "JK000124010001" },
                new List<JKDetailDTO>(), "1001", "test", "0001", "一店", ref err));

            Assert.Null(approved);
            Assert.Equal("单据JK000124010001不存在", err);
            Assert.DoesNotContain("UPDATE [dbo].[t_rm_payin_master]", log);
        }
    }
}
