/*
 * Holds a check that a supplier number exists with a given flag, and the default sort order for a
 * stock report by barcode group; the class is partial and builds on the base report service.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryBarcodeGroupAppService : BaseReportAppService<RptStockQueryBarcodeGroupDTO>
    {
        ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// 验证供应商编号是否存在
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository evmetorRepository = new EvmetorRepository();
            string sqlStr = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var parameters = new[] {
                 new SqlParameter("@supcust_no", supcust_no),
                 new SqlParameter("@supcust_flag", supcust_flag)
            };
            var model = evmetorRepository.Database.SqlQuery<t_bd_supcust_info>(sqlStr, parameters).ToList();

            if (model.Count == 0)
            {
                return false;
            }
            return true;
        }

        protected override string GetDefaultSort()
        {
            // Sorts by item class, then item, colour and size.
            return "item_clsno,item_no,color_id,size_id";
        }
    }

}
