using System;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Fim;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Fim
{
    /// <summary>
    /// Finance sheets saved through their controllers in process, behind the licence (an operator logged
    /// in), against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class FinanceSheetTests
    {
        private readonly SqlStandIn _sql;

        public FinanceSheetTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// Saving a new charge sheet through its controller numbers it for the operator's branch, totals its lines
        /// and inserts master and lines in one transaction.
        /// </summary>
        [Fact]
        public void ChargeSheet_SaveNew_InsertsMasterAndLinesInOneTransaction()
        {
            TestSession.LogIn("1001", "0001");
            var data = JObject.FromObject(new
            {
                master = new { sup_no = "S01", branch_no = "0001", oper_id = "1001", inout_flag = 1 },
                details = new[] { new { row_id = 1, charge_no = "01", sub_amt = 12.5m }, new { row_id = 2, charge_no = "02", sub_amt = 7.5m } }
            });
            SaveResponseDTO<FCMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new FCController().SaveSheet(data));

            Assert.True(res.success, res.message);
            Assert.StartsWith("FC0001" + DateTime.Now.ToString("yyMMdd"), res.master.sheet_no);
            Assert.Equal(20m, res.master.sheet_amt);
            string[] sql = FinanceTests.AssertOneTransaction(log, "t_fm_charge_", 3);
            Assert.Contains(sql, l => l.Contains("INSERT [dbo].[t_fm_charge_detail]") && l.Contains("=12.5000"));
        }

        /// <summary>
        /// A rebate sheet (a business sheet) saved through its controller inserts master and lines in one transaction;
        /// without details the controller answers which argument is missing.
        /// </summary>
        [Fact]
        public void RebateSheet_SaveNew_InsertsInOneTransaction()
        {
            TestSession.LogIn("1001", "0001");
            var data = JObject.FromObject(new
            {
                master = new { supcust_no = "S01", branch_no = "0001", oper_id = "1001" },
                details = new[] { new { row_id = 1, item_no = "1001", kb_qty = 2m, kb_amt = 3m, sub_amt = 6m } }
            });
            SaveResponseDTO<KBMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new KBController().SaveSheet(data));

            Assert.True(res.success, res.message);
            Assert.StartsWith("KB0001", res.master.sheet_no);
            FinanceTests.AssertOneTransaction(log, "t_kb_sheet_", 2);
            SaveResponseDTO<KBMasterDTO> missing = new KBController().SaveSheet(JObject.FromObject(new { master = new { branch_no = "0001" } }));
            Assert.False(missing.success);
            Assert.Equal(string.Format(Message.ArgNull, "details"), missing.message);
        }
    }
}
