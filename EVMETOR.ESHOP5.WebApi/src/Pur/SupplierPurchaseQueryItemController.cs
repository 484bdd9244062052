/*
 * Registers the controller for supplier purchase item document detail. It adds a typed view of the
 * service held by the base class. Both constructors hand an application service to the base.
 * ReportAS then reads it back as the generic report service type.
 */
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// 供应商采购商品单据明细
    /// </summary>
    public class SupplierPurchaseQueryItemController : BaseReportController<SupplierPurchaseQueryItemDTO>
    {
        /// <summary>
        /// 初始化<see cref="SupplierPurchaseQueryItemController"/>类的新实例。
        /// </summary>
        public SupplierPurchaseQueryItemController() : base(new SupplierPurchaseQueryItemAppService())
        {
        }
        /// <summary>
        /// 初始化<see cref="SupplierPurchaseQueryItemController"/>类的新实例。
        /// </summary>
        /// <param name="appService">供应商采购商品单据明细应用层</param>
        public SupplierPurchaseQueryItemController(SupplierPurchaseQueryItemAppService appService) : base(appService) { }
        protected BaseReportAppService<SupplierPurchaseQueryItemDTO> ReportAS
        {
            get
            {
                // Casts BaseAS again on every access, with no caching. If the base holds a service
                // that does not derive from BaseReportAppService<SupplierPurchaseQueryItemDTO>,
                // every read throws InvalidCastException.
                return (BaseReportAppService<SupplierPurchaseQueryItemDTO>)BaseAS;
            }
        }
    }
}
