/*
 * Binds BaseReportController to RptStockOutQueryDTO and a new RptStockOutQueryAppService instance;
 * it adds no members of its own.
 */
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Cloth.Query;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class RptStockOutQueryController : BaseReportController<RptStockOutQueryDTO>
    {
        public RptStockOutQueryController()
            : base(new RptStockOutQueryAppService())
        {
        }

    }
}
