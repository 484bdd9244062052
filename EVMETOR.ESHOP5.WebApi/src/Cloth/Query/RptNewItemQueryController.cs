using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Cloth.Query;

namespace EVMETOR.ESHOP5.WebApi.Cloth.Query
{
    /// <summary>
    /// New-item report; querying and paging come from BaseReportController.
    /// </summary>
    public class RptNewItemQueryController : BaseReportController<RptNewItemQueryDTO>
    {
        public RptNewItemQueryController()
            : base(new RptNewItemQueryAppService())
        {
        }

    }
}
