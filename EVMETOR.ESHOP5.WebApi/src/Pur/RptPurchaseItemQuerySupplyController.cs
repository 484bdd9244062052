using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// 按供应商查询
    /// </summary>
    public class RptPurchaseItemQuerySupplyController : BaseReportController<RptPurchaseItemQuerySupplyDTO>
    {
        /// <summary>
        /// 初始化<see cref="RptPurchaseItemQuerySupplyController"/>类的新实例。
        /// </summary>
        public RptPurchaseItemQuerySupplyController() : base(new RptPurchaseItemQuerySupplyAppService())
        {
        }
    }
}
