/*
 * Connects RptWhSalePriceItemDTO to BaseReportController using a new RptWhSalePriceItemAppService.
 * Everything beyond construction is inherited.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptWhSalePriceItemController : BaseReportController<RptWhSalePriceItemDTO>
    {
        public RptWhSalePriceItemController()
            : base(new RptWhSalePriceItemAppService())
        { }
    }
}
