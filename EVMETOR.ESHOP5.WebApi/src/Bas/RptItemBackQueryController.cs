/*
 * Binds BaseReportController to RptItemBackQueryDTO and a new RptItemBackQueryAppService instance;
 * it adds no members of its own.
 */
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Cloth.Query;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class RptItemBackQueryController : BaseReportController<RptItemBackQueryDTO>
    {
        public RptItemBackQueryController()
            : base(new RptItemBackQueryAppService())
        {
        }

    }
}
