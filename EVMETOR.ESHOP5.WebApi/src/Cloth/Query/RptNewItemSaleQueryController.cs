using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Cloth.Query;

namespace EVMETOR.ESHOP5.WebApi.Cloth.Query
{
    /// <summary>
    /// New-item sales report; all endpoints are inherited from BaseReportController.
    /// </summary>
    public class RptNewItemSaleQueryController : BaseReportController<RptNewItemSaleQueryDTO>
    {
        public RptNewItemSaleQueryController()
            : base(new RptNewItemSaleQueryAppService())
        {
        }

    }
}
