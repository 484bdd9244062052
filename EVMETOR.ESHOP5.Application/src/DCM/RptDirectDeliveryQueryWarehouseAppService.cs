/*
 * Overrides two hooks of BaseReportAppService for the warehouse-level summary of the combined
 * transfer query. It supplies the SUM expressions that total quantities, taxed and untaxed amounts
 * and tax, and it supplies the fallback sort column.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 综合调拨查询全部统计AppService
    /// </summary>
    public partial class RptDirectDeliveryQueryWarehouseAppService : BaseReportAppService<RptDirectDeliveryQueryWarehouseDTO>
    {
        ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// 查询时求和字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The aliases keep the original column names, matching the DTO properties mo_qty
            // through tax_amt.
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }
        
        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are ordered by outgoing branch code when the request gives no sort.
            return "branch_no";
        }

    }
}
