/*
 * Binds RptSalePurDTO to BaseReportController through a new RptSalePurAppService. The constructor
 * is the class's only member.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSalePurController : BaseReportController<RptSalePurDTO>
    {
        public RptSalePurController()
            : base(new RptSalePurAppService())
        { }
    }
}
