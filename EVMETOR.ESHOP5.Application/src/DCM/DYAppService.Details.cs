using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 明细查询的参数：单号必填，页号不小于 0，每页行数大于 0
        /// </summary>
        protected List<SqlParameter> GetDetailsParams(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            return new List<SqlParameter>
            {
                new SqlParameter("@branchNo", SqlDbType.VarChar, 8) { Value = branchNo },
                new SqlParameter("@sheetNo", SqlDbType.VarChar, 20) { Value = sheetNo },
                new SqlParameter("@pageIndex", SqlDbType.Int) { Value = pageIndex.Value },
                new SqlParameter("@pageSize", SqlDbType.Int) { Value = pageSize.Value }
            };
        }
    }
}
