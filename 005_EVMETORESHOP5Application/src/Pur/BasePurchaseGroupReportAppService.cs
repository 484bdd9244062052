using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Entity.Enums;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.BaseData.dept;
using EVMETOR.ESHOP5.Domain.Shop.Implement;
using EVMETOR.ESHOP5.Domain.Shop.Contract;
using EVMETOR.ESHOP5.Entity.extension;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购统计报表基类
    /// </summary>
    public abstract class BasePurchaseGroupReportAppService<TReportDTO> : BaseGroupReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
    {
        /// <summary>
        /// Adds no members; it exists as the shared base type for purchase reports.
        /// </summary>
        protected BasePurchaseGroupReportAppService()
        { }
    }
}
