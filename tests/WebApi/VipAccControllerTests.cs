using System;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Vip;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.WebApi
{
    /// <summary>
    /// VipAccController's points clearing called in process, as the route hands a request on (the licence check
    /// lets this action through with or without a login), against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class VipAccControllerTests
    {
        private readonly SqlStandIn _sql;

        public VipAccControllerTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// Clearing a branch's points with the day's special password needs a logged-in operator: without one it is
        /// refused and nothing is written; the operator who logs in clears them under his own id.
        /// </summary>
        [Fact]
        public void ClearPoint_NeedsALoggedInOperator()
        {
            var data = JObject.FromObject(new { pwd = DateTime.Now.ToString("yyyyMMdd"), branch_no = "0001" });
            QueryOneResponseDTO<VipAccClearProgressDTO> res = null;

            TestSession.Start();
            string log = _sql.LogOf(() => res = new VipAccController().ClearPoint(data));

            Assert.False(res.success);
            Assert.DoesNotContain("t_rm_vip_info", log);

            TestSession.LogIn("1002");
            log = _sql.LogOf(() => res = new VipAccController().ClearPoint(data));

            Assert.True(res.success, res.message);
            Assert.Contains(log.Split('\n'), l => l.Contains("update t_rm_vip_info set dec_num") && l.Contains("@oper_id=N'1002'"));
        }
    }
}
