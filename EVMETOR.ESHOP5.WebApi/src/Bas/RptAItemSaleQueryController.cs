/*
 * Binds the grouped-report endpoints of BaseGroupReportController to RptAItemSaleQueryAppService,
 * with RptAItemSaleQueryDTO as the row type.
 */
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Bas;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class RptAItemSaleQueryController : BaseGroupReportController<RptAItemSaleQueryDTO>
    {
        public RptAItemSaleQueryController() : base(new RptAItemSaleQueryAppService()) { }
    }
}
