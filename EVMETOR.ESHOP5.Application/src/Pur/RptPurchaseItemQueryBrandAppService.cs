/*
 * Provides the brand-level purchase item report's pieces to its base report service. These are the
 * aggregate column list used when rows are summed, the default sort column, and a private check
 * that a supplier with a given number and supplier type exists in t_bd_supcust_info.
 */
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptPurchaseItemQueryBrandAppService : BasePurchaseReportAppService<RptPurchaseItemQueryBrandDTO>
    {
        /// <summary>
        /// Each measure is summed, and profit_rate is derived from those sums rather than averaged;
        /// the CASE yields 0 when total sales sum to zero instead of dividing by zero, e.g. profit
        /// 20 over sales 100 gives 0.2.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,
SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt,
SUM(new_item_qty) AS new_item_qty,SUM(total_sale_qty) AS total_sale_qty,
SUM(total_sale_amt) AS total_sale_amt,SUM(profit_amt) AS profit_amt,
CASE WHEN SUM(total_sale_amt) <> 0 THEN SUM(profit_amt) / SUM(total_sale_amt) ELSE 0 END AS profit_rate";
        }

        /// <summary>
        /// 根据供应商编号获取供应商类型，并与输入的供应商类型比对
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository rep = new EvmetorRepository();
            string sCheckSql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            
            // Null arguments are sent as empty strings, so they match only rows whose fields are
            // empty.
            List<t_bd_supcust_info> supplyNoList = rep.Database.SqlQuery<t_bd_supcust_info>(sCheckSql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();//和供应商编号&供应商类型
              // One matching row or several gives the same true result.
              if(supplyNoList.Count==0)
                    return false;
            return true;
        }

        protected override string GetDefaultSort()
        {
            // Sorting falls back to the brand column.
            return "item_brand";
        }
    }
}
