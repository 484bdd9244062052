/*
 * Declares part of the supply stock report service: a settings service created with each instance,
 * and a private check. The check asks the supplier table, through a newly created repository,
 * whether any row has both the given supplier number and flag, and returns true when at least one
 * does.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQuerySupplyAppService : BaseReportAppService<RptStockQuerySupplyDTO>
    {
        ISysSettingService sysSetSrv = new SysSettingService();

        private Boolean checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository receiveRepo = new EvmetorRepository();
            string strsql = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            // Both values are bound as parameters; all columns are read only so the matches can be
            // counted.
            List<t_bd_supcust_info> checksupplyno = receiveRepo.Database.SqlQuery<t_bd_supcust_info>(strsql, new SqlParameter("@supcust_no", supcust_no),
                              new SqlParameter("@supcust_flag", supcust_flag)).ToList();
            if (checksupplyno.Count == 0) { return false; }
            else { return true; };
        }

    }
}
