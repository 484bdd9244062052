/*
 * Connects RptPurSaleItemQueryDTO to BaseReportController using a new
 * RptPurSaleItemQueryAppservice, and declares nothing else.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptPurSaleItemQueryController : BaseReportController<RptPurSaleItemQueryDTO>
    {
        public RptPurSaleItemQueryController():
            base(new RptPurSaleItemQueryAppservice())
        { }
    }
}
