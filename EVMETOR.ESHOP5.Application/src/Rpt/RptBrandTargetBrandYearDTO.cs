/*
 * Holds one row of the yearly brand target report: period, code and name, target and actual sales
 * and gross profit as nullable decimals, and the two completion rates as strings.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBrandTargetBrandYearDTO : BaseReportDTO
    {
        public string year_month { get; set; }

        public string code_id { get; set; }
        public string code_name { get; set; }
        public Nullable<decimal> target_sale_amt { get; set; }//目标销售

        public Nullable<decimal> sale_amt { get; set; }//销售金额


        public string target_sale_per { get; set; } //销售完成率

        public Nullable<decimal> target_profit_amt { get; set; } //目标毛利

        public Nullable<decimal> profit_amt { get; set; }//毛利金额

        public string target_profit_per { get; set; }  //毛利完成率
    }
}
