/*
 * Phone report controller whose only code hands a new RptStockQueryForBranchAppservice to its
 * base.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptStockQueryForBranchController : BasePhoneReportController<RptStockQueryForBranchDTO>
    {
        public RptStockQueryForBranchController()
            : base(new RptStockQueryForBranchAppservice())
        {

        }
    }
}
