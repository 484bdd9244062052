using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.TS;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Common
{
    /// <summary>
    /// The common look-ups (CommonAppService), public functions and TV plans through their services, against the
    /// SQL Server stand-in (an empty database).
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
    }
}
