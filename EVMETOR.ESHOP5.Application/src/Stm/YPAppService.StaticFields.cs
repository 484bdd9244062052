/*
 * Holds static fields for the partial YPAppService, shared by every instance in the process.
 */
using System.Web;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 采购验货单服务
    /// </summary>
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        /// <summary>
        /// Mutable and static, so any change affects all instances at once.
        /// </summary>
        private static bool _isItemExactMatch = false;

        /// <summary>
        /// Readonly, so it cannot be reassigned after type initialisation.
        /// </summary>
        private static readonly string _exportDirName = "ExportFiles";
    }
}
