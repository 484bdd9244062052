/*
 * Row type for the salesperson target report, whose sale_amt and target_amt are named to match the
 * query's columns.
 */
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Phone
{
    public class ChartSellManTargetAnalysisDTO : BasePhoneReportDTO
    {
        // code_id
        //  sale_man
        // target_amt
        // sale_amt
        
        public decimal? sale_amt { get; set; }
        public decimal? target_amt { get; set; }
     
 
     
  
    }
}
