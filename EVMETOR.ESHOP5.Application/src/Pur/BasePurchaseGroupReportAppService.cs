/*
 * Abstract base for purchase group reports. It adds nothing to BaseGroupReportAppService and keeps
 * the same DTO constraint.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购统计报表基类
    /// </summary>
    public abstract class BasePurchaseGroupReportAppService<TReportDTO> : BaseGroupReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
    {
        protected BasePurchaseGroupReportAppService()
        { }
    }
}
