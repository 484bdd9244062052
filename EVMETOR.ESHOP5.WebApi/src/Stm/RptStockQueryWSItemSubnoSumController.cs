/*
 * Exposes the RptStockQueryWSItemSubnoSum report by passing a new
 * RptStockQueryWSItemSubnoSumAppService to BaseReportController, typed to RptStockQueryWSDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 商品库存查询（按商品货号汇总）
    /// </summary>
    public class RptStockQueryWSItemSubnoSumController : BaseReportController<RptStockQueryWSDTO>
    {
        public RptStockQueryWSItemSubnoSumController()
            : base(new RptStockQueryWSItemSubnoSumAppService()) { }
    }
}
