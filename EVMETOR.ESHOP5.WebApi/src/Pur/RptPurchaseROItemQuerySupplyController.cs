using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// 按供应商查询供应商退库商品明细
    /// </summary>
    public class RptPurchaseROItemQuerySupplyController : BaseReportController<RptPurchaseROItemQuerySupplyDTO>
    {
        /// <summary>
        /// 初始化<see cref="RptPurchaseROItemQuerySupplyController"/>类的新实例。
        /// </summary>
        public RptPurchaseROItemQuerySupplyController() : base(new RptPurchaseROItemQuerySupplyAppService())
        {
        }
    }
}
