/*
 * Supplies the aggregate column list and default sort that BaseReportAppService combines into a
 * report over rows carrying sale_qty, sale_amt, deduct_amt and two up_father deduct amounts.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptVipFenxiaoTichengQueryBrandTichengAppService : BaseReportAppService<RptVipFenxiaoTichengQueryBrandTichengDTO>
    {
        private IVipSettingService _sysVipSet;

        protected override string GetSumSqlString()
        {
            // deduct_rate is summed deduct_amt over summed sale_amt, so 15 deducted on 300 sold
            // gives 0.05. A sales total of 0 yields 1 instead of dividing by zero.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
SUM(deduct_amt) AS deduct_amt,
sum(up_father1_deduct_amt) as up_father1_deduct_amt,
sum(up_father2_deduct_amt) as up_father2_deduct_amt,
(case  when SUM(sale_amt)=0 then 1 else SUM(deduct_amt)/SUM(sale_amt) end) as  deduct_rate";
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }

        //判断该供应商是否存在
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Looks up t_bd_supcust_info by both number and flag, querying null arguments as empty
            // strings, and returns true when at least one row matches.
            EvmetorRepository rep = new EvmetorRepository();
            string strSql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> list = rep.Database.SqlQuery<t_bd_supcust_info>(strSql, new SqlParameter("@supcust_no", supcust_no ?? ""), new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (list.Count == 0)
            {
                return false;
            }
            return true;
        }
    }

}
