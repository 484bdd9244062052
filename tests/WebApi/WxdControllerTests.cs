using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.WebApi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.WebApi
{
    /// <summary>WxdController's registration call-back against the SQL Server stand-in (an empty database).</summary>
    [Collection("sql")]
    public class WxdControllerTests
    {
        private readonly SqlStandIn _sql;

        public WxdControllerTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        /// <summary>The mini shop counts as enabled by the shop id setting that its registration saves.</summary>
        [Fact]
        public void RegisterBack_SavesTheShopIdThatEnablesTheMiniShop()
        {
            string saved = _sql.LogOf(() => new WxdController().RegisterBack(JObject.FromObject(new { shopid = "88001", password = "x", phone = "13800000000" })));
            string read = _sql.LogOf(() => new OperGrantService().GetWxdShopId());

            Assert.Contains("N'wxd_shopid'", saved);
            Assert.Contains("N'wxd_shopid'", read);
        }
    }
}
