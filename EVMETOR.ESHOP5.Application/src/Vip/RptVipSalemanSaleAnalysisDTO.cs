/*
 * Holds one row of the salesperson sales analysis, read from the stored procedure's output table.
 * It is also used as the summary row, where the amounts are totals and the rates are averages.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSalemanSaleAnalysisDTO : BaseReportDTO
    {
        public string branch_no { get; set; } 
        public string branch_name { get; set; }

        public string sale_id { get; set; }
        public string sale_name { get; set; } 
        /// <summary>
        /// These properties are not nullable, so each column mapped into them must hold a value in
        /// every row.
        /// </summary>
        public int in_sale_day { get; set; }
        public decimal sale_amt { get; set; } 
        public decimal day_sale_amt { get; set; } 
        public decimal cust_num { get; set; } 
        public decimal item_num { get; set; } 
        public decimal vip_num { get; set; } 
        /// <summary>
        /// Receives 0.00, along with profit_rate, when the operator has neither price right B nor
        /// E.
        /// </summary>
        public decimal profit_amt { get; set; } 
        public decimal ret_amt { get; set; } 
        public decimal sale_branch_rate { get; set; } 
        public decimal ret_rate { get; set; } 
        public decimal cust_price { get; set; } 
        public decimal cust_item_avg { get; set; } 
        public decimal profit_rate { get; set; } 
    }
}
