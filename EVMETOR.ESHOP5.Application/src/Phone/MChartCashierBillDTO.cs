/*
 * Row type for the cashier summary; sale_amt and ret_amt receive the query's columns of the same
 * names.
 */
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MChartCashierBillDTO : BasePhoneReportDTO
    {
        // branch_no
        //  branch_name
        // oper_id
        // oper_name
        // real_amt
        
        public decimal? sale_amt { get; set; }
        public decimal? ret_amt { get; set; }
     
 
     
  
    }
}
