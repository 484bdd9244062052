using EVMETOR.ESHOP5.Entity;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Application.Stm;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 商品库存查询(批发)
    /// </summary>
    public class RptStockQueryWSGroupController : BaseGroupReportController<RptStockQueryItemDTO>
    {
        /// <summary>
        /// 实例化类
        /// </summary>
        public RptStockQueryWSGroupController()
            : base(new EVMETOR.ESHOP5.Application.Stm.RptStockQueryWSGroupAppService())
        { }
    }
}
