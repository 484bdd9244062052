/*
 * Supplies the per-item purchase report's pieces: a list of SUM aggregates over the quantity and
 * amount columns, a default sort on item_no, and a supplier lookup that reports whether a supplier
 * record with a given code and flag exists. The aggregate aliases repeat the column names, so a
 * summed row fills the same DTO properties as a detail row.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{

    /// <summary>
    /// 表示采购分商品查询应用程序服务类。
    /// </summary>
    public partial class RptPurchaseItemQueryItemAppService : BasePurchaseReportAppService<RptPurchaseItemQueryItemDTO>
    {

        /// <summary>
        /// 获取用于汇总查询的 SQL 语句。
        /// </summary>
        /// <returns>返回一个 <see cref="String"/> 值，表示汇总查询的 SQL 语句。</returns>
        protected override string GetSumSqlString()
        {
            // Each SUM keeps its column name as its alias, so a new summed column needs an entry
            // here and a matching property in RptPurchaseItemQueryItemDTO.
            string sql = @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
                     SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
                     SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,
                     SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
                     SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt";

            return sql;
        }

        /// <summary>
        /// 获取用于默认排序的字段名。
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }


        /// <summary>
        /// 根据条件判断普销或者是供应商
        /// </summary>
        /// <param name="supcust_no">供应商代码</param>
        /// <param name="supcust_flag">1：供应商，2：普销供应商</param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {


            EvmetorRepository rep = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            // Null arguments are sent as empty strings, so the parameters never carry a null. A
            // new repository is made on each call, and any row matching both code and flag makes
            // the result true.
            List<t_bd_supcust_info> list = rep.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? String.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? String.Empty)).ToList();

            if (list.Count == 0)
            {
                return false;
            }
            return true;

        }


    }

}
