using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// 按品牌查询供应商退库商品明细
    /// </summary>
    public class RptPurchaseROItemQueryBrandController : BaseReportController<RptPurchaseROItemQueryBrandDTO>
    {
        /// <summary>
        /// 初始化<see cref="RptPurchaseROItemQueryBrandController"/>类的新实例。
        /// </summary>
        public RptPurchaseROItemQueryBrandController() : base(new RptPurchaseROItemQueryBrandAppService())
        {
        }
    }
}
