/*
 * A report controller for after-sales info queries that adds nothing beyond giving the base report
 * controller its service.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Cloth.AfterSales;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Cloth.AfterSales
{
    public class AfterSalesInfoQueryController : BaseReportController<AfterSalesInfoQueryDTO>
    { 
        public AfterSalesInfoQueryController():base(new AfterSalesInfoQueryAppService())
        {

        }
    }
}
