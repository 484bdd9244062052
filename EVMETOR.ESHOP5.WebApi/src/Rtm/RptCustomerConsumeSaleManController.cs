/*
 * Connects RptCustomerConsumeSaleManDTO to BaseReportController by passing a new
 * RptCustomerConsumeSaleManAppService. The class declares nothing else.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Application;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{    
    public class RptCustomerConsumeSaleManController : BaseReportController<RptCustomerConsumeSaleManDTO>
    {
        public RptCustomerConsumeSaleManController() :
            base(new RptCustomerConsumeSaleManAppService()
        )
        { }
    }
}
