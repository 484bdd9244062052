/*
 * Sets up the item-level stock report service, with item_no as its default sort column. A helper
 * looks up the supplier table to check whether a supplier code exists under a given supplier flag.
 * Both values are bound as parameters and compared exactly.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryItemAppService : BaseReportAppService<RptStockQueryItemDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();

        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository miscReposity = new EvmetorRepository();
            string checkSupcust = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var checkSupcustParms = new List<SqlParameter>() { 
                                        new SqlParameter("@supcust_no", supcust_no),
                                        new SqlParameter("@supcust_flag", supcust_flag)
                                    };
            // All matching rows are loaded, but only their count is used: true for one or more
            // rows, false for none.
            var checkSupcustData = miscReposity.Database.SqlQuery<t_bd_supcust_info>(checkSupcust, checkSupcustParms.ToArray()).ToList();
            if (checkSupcustData.Count == 0)
            {
                return false;
            }
            return true;
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }
}
