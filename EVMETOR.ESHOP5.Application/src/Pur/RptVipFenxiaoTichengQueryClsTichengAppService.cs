/*
 * Supplies the aggregate column list and default sort for a report whose rows carry branch, member
 * and item_clsno fields. It also declares the row type that the report results are mapped into,
 * with nullable decimals for the summed quantities, amounts and rates.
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
    public partial class RptVipFenxiaoTichengQueryClsTichengAppService : BaseReportAppService<RptVipFenxiaoTichengQueryClsTichengDTO>
    {
        private IVipSettingService _sysVipSet;

        protected override string GetSumSqlString()
        {
            // When summed sale_amt is 0, deduct_rate becomes 1 rather than dividing by zero.
            // Otherwise, for example, 20 deducted on 400 sold gives 0.05.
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
            // Returns true when t_bd_supcust_info has any row with both the given number and flag.
            // Null arguments are queried as empty strings, so they match only rows holding empty
            // values.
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

    /// <summary>
    /// One report row. Property names follow the column aliases of the report query, including the
    /// aliases summed in GetSumSqlString.
    /// </summary>
    public class RptVipFenxiaoTichengQueryClsTichengDTO : BaseReportDTO
    {
        //门店编号
        public string branch_no { get; set; }

        //门店名称
        public string branch_name { get; set; }

        //会员卡号
        public string card_id { get; set; }

        //会员卡号(包括自动生成卡号)
        public string card_no { get; set; }

        //会员姓名
        public string vip_name { get; set; }

        //会员等级
        public string card_type { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        //销售数量
        public decimal? sale_qty { get; set; }

        //销售金额
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// deduct_rate and the three amounts below are nullable and correspond to the aliases
        /// aggregated in GetSumSqlString.
        /// </summary>
        public decimal? deduct_rate { get; set; }
        public decimal? deduct_amt { get; set; }
        public decimal? up_father1_deduct_amt { get; set; }
        public decimal? up_father2_deduct_amt { get; set; }
    }
}
