using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// 按单据查询
    /// </summary>
    public class RptPurchaseItemQuerySheetController : BaseReportController<RptPurchaseItemQuerySheetDTO>
    {
        /// <summary>
        /// 初始化<see cref="RptPurchaseItemQuerySheetController"/>类的新实例。
        /// </summary>
        public RptPurchaseItemQuerySheetController() : base(new RptPurchaseItemQuerySheetAppService())
        {
        }
    }
}
