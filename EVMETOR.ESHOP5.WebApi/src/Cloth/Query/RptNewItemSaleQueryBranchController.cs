using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Cloth.Query;

namespace EVMETOR.ESHOP5.WebApi.Cloth.Query
{
    /// <summary>
    /// New-item sales report by branch; all endpoints are inherited from the base.
    /// </summary>
    public class RptNewItemSaleQueryBranchController : BaseReportController<RptNewItemSaleQueryBranchDTO>
    {
        public RptNewItemSaleQueryBranchController()
            : base(new RptNewItemSaleQueryBranchAppService())
        {
        }

    }
}
