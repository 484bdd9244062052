/*
 * Exposes the RptStockQuerySeason report by passing a new RptStockQuerySeasonAppService to
 * BaseReportController, typed to RptStockQuerySeasonDTO.
 */
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 库存查询(索引，产地，法定单位，季节)
    /// </summary>
    public class RptStockQuerySeasonController : BaseReportController<RptStockQuerySeasonDTO>
    {
        public RptStockQuerySeasonController()
            : base(new RptStockQuerySeasonAppService()) { }
    }
}
